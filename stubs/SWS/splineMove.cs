// Stand-in for Simple Waypoint System's mover (SWS.splineMove): moves its object along the path's waypoints (straight
// between them) at speed over game time and fires each waypoint's event on reaching it.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SWS
{
	public class splineMove : MonoBehaviour
	{
		public PathManager pathContainer;
		public bool moveToPath;
		public float speed = 5f;
		public List<UnityEvent> events = new List<UnityEvent>();

		// The path's waypoint positions, taken when the move starts or the path is set.
		public Vector3[] waypoints = new Vector3[0];

		bool moving;
		int nextWaypoint;

		// Takes the path; with start it also starts moving along it.
		public void SetPath(PathManager path, bool start)
		{
			Stop();
			pathContainer = path;
			ReadWaypoints();
			if (start) StartMove();
		}

		public void StartMove()
		{
			if (pathContainer == null) { Debug.LogWarning(name + ": splineMove has no path to move on"); return; }
			ReadWaypoints();
			if (waypoints.Length == 0) return;
			nextWaypoint = 0;
			moving = true;
			if (!moveToPath)
			{
				transform.position = waypoints[0];
				Reach();
			}
		}

		public void Stop()
		{
			moving = false;
		}

		void ReadWaypoints()
		{
			Transform[] points = pathContainer != null && pathContainer.waypoints != null ? pathContainer.waypoints : new Transform[0];
			waypoints = new Vector3[points.Length];
			for (int i = 0; i < points.Length; i++) waypoints[i] = points[i] ? points[i].position : Vector3.zero;
			while (events.Count < waypoints.Length) events.Add(new UnityEvent());
		}

		void Update()
		{
			float distance = speed * Time.deltaTime;
			while (moving && distance > 0f)
			{
				Vector3 target = waypoints[nextWaypoint];
				float left = Vector3.Distance(transform.position, target);
				if (left > distance)
				{
					transform.position = Vector3.MoveTowards(transform.position, target, distance);
					return;
				}
				distance -= left;
				transform.position = target;
				Reach();
			}
		}

		// Fires the reached waypoint's event; past the last waypoint the move ends.
		void Reach()
		{
			int reached = nextWaypoint;
			nextWaypoint++;
			if (nextWaypoint >= waypoints.Length) moving = false;
			// a listener may stop the move or start another path
			if (reached < events.Count && events[reached] != null) events[reached].Invoke();
		}
	}
}
