/*
 * Holds inspector-assigned groups of SWS path managers for enter, exit, reinforce and
 * enter-from-above movement.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class Paths : MonoBehaviour
{
	public List<SWS.PathManager> enterPaths;
	public List<SWS.PathManager> exitPaths;
	public List<SWS.PathManager> reinforcePaths;
	public List<SWS.PathManager> enterFromAbovePaths;
}
