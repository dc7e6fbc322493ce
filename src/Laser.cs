/*
 * Moves a laser bolt each frame and destroys it when its lifetime runs out or it comes within
 * destroyDistance of its target.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Laser : MonoBehaviour {

	public float 	speed;
	public float 	maxLifeTime;
	public float 	destroyDistance;
	
	Vector3 target;
	Vector3 targetDirection;
	Boolean targetSet;
	
	float spawnTime;

	public List<MeshRenderer> meshRenderers;
	public Player owner {get; set;}

	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(targetSet)
			transform.position += targetDirection*speed*Time.deltaTime;
		else
			transform.position += transform.forward*speed*Time.deltaTime;
			
		// spawnTime holds the bolt's age. Without setTarget, target stays at the world origin, so
		// the distance test uses that point.
		spawnTime += Time.deltaTime;
		if(spawnTime > maxLifeTime || Vector3.Distance(transform.position, target)<destroyDistance)
		{
			Destroy(gameObject);
		}
	}
	
	public void setTarget(Vector3 targetPosition, Player owner)
	{
		target = targetPosition;
		// The direction is fixed here, so a fighter that moves away is not followed.
		targetDirection = (targetPosition-transform.position).normalized;
		targetSet = true;
		this.owner = owner;
	}

	public void setSharedMaterial(Material sharedMaterial)
	{
		MeshRenderer meshRenderer = GetComponentInChildren<MeshRenderer>();
		
		if(meshRenderer != null)
		{
			meshRenderer.gameObject.GetComponent<Renderer>().sharedMaterial = sharedMaterial;
		}
	}
}
