/*
 * Plain class, created with new, whose rotation speed starts at 0.4 per instance.
 */
using UnityEngine;

public class UserSettings
{
	public float rotationSpeed = 0.4f;
    
	public UserSettings ()
	{
	}
}
