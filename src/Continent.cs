using System.Collections.Generic;
using UnityEngine;

/**
 * Class that represents a Continent in gameplay.
 * 
 * 
 **/
public class Continent : MonoBehaviour
{
    /** continent bonus value **/
    public int bonus = -1;

    /** list of territory references (serialized, so the list OnValidate collects in the editor reaches a build) **/
    public List<Territory> territories;

    /** 
     * Method that collects the territories placed under this continent.
     * 
     **/
    private void OnValidate()
    {
        territories = new List<Territory>(gameObject.GetComponentsInChildren<Territory>());
    }
}
