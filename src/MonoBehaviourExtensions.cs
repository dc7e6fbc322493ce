/*
 * Holds small list helpers.
 */
using UnityEngine;
using System.Collections.Generic;
using Parse;


/// <summary>
/// Extension methods to work with different data types and Components
/// </summary>
public static class MonoBehaviourExtensions
{
	/// <summary>
	/// False for a null list or any index outside 0..Count-1, e.g. index 3 on a three-item list.
	/// </summary>
	public static bool isValidIndex<T>(this List<T> listToCheck, int index){
		return listToCheck != null && index >= 0 && index < listToCheck.Count;
	}
}
