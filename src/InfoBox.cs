/*
 * Holds the InfoRow entries that make up one info box.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InfoBox : MonoBehaviour
{
	public List<InfoRow> rows;
}
