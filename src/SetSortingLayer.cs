/*
 * When the object starts, every MeshRenderer beneath it, including inactive ones, is moved onto
 * the sorting layer named by layerName.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SetSortingLayer : MonoBehaviour {

	public string layerName;

	// Use this for initialization
	void Start () {

		// Get all my child MeshRenderer components  (even if they're disabled)
		MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>(true);

		if (renderers != null)
		{
			// Go through each renderer and set its sorting layer name
			foreach(MeshRenderer m in renderers)
			{
				m.sortingLayerName = layerName;
			}
		}
	}
}
