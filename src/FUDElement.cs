/*
 * Serializable settings for one UI button: name, rotation speed and flip time.
 */
using UnityEngine;


[System.Serializable]
public class FUDElement
{
	public string elementName;
	public UnityEngine.UI.Button button;
	public float roationsSpeed;
	public float flipTime;
}
