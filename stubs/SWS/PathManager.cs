// Stand-in for Simple Waypoint System's path (SWS.PathManager): the waypoints a mover follows.
using UnityEngine;

namespace SWS
{
	public class PathManager : MonoBehaviour
	{
		public Transform[] waypoints = new Transform[0];
	}
}
