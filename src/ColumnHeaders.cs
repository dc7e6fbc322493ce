using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/**
 * Class that holds the column header images.
 * 
 **/
public class ColumnHeaders : MonoBehaviour
{

	/** Column header list **/
	public List<Image> headers;


}
