// Stand-in for UnityEngine.Canvas, the root of a UI: it keeps the camera it is drawn with and draws nothing.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		[SerializeField] Camera m_WorldCamera;

		public Camera worldCamera { get { return m_WorldCamera; } set { m_WorldCamera = value; } }
	}
}
