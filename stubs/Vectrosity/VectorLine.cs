// Stand-in for Vectrosity (VectorLine): a line holds its points, colours, width, texture and layer and draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public enum LineType { Continuous }

	public class VectorLine
	{
		readonly string name;
		readonly List<Vector3> points3;
		readonly float lineWidth;
		readonly LineType lineType;
		public Texture texture;
		public Transform drawTransform;
		readonly List<Color32> colors = new List<Color32>();
		bool autoDraw;

		// The line's object, as Vectrosity makes one with a mesh renderer for each line.
		public GameObject gameObject { get; }

		public VectorLine(string name, List<Vector3> points, Texture texture, float width, LineType lineType)
		{
			this.name = name;
			points3 = points;
			this.texture = texture;
			lineWidth = width;
			this.lineType = lineType;
			gameObject = new GameObject(name);
			gameObject.AddComponent<MeshRenderer>();
		}

		public int layer
		{
			get { return gameObject.layer; }
			set { gameObject.layer = value; }
		}

		public bool active
		{
			get { return gameObject.activeSelf; }
			set { gameObject.SetActive(value); }
		}

		// One colour for each segment.
		public void SetColors(List<Color32> segmentColors)
		{
			colors.Clear();
			colors.AddRange(segmentColors);
		}

		// Redrawn every frame from now on (nothing is drawn here).
		public void Draw3DAuto()
		{
			autoDraw = true;
		}

		// Fills the line's points with an arc around origin in the plane whose normal is upVector, from startDegrees to
		// endDegrees. The list made for the line gives the number of points (its capacity when it is still empty).
		public void MakeArc(Vector3 origin, Vector3 upVector, float xRadius, float yRadius, float startDegrees, float endDegrees)
		{
			int count = points3.Count >= 2 ? points3.Count : Mathf.Max(points3.Capacity, 2);
			Quaternion frame = Quaternion.LookRotation(-upVector, upVector);
			points3.Clear();
			for (int i = 0; i < count; i++)
			{
				float angle = Mathf.Lerp(startDegrees, endDegrees, i / (float)(count - 1)) * Mathf.Deg2Rad;
				points3.Add(origin + frame * new Vector3(Mathf.Sin(angle) * xRadius, Mathf.Cos(angle) * yRadius, 0f));
			}
		}
	}
}
