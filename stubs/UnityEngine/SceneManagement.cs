// Stand-in for UnityEngine.SceneManagement: the active scene, as loaded by the engine stand-in (Engine.cs).
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() => new Scene { name = Engine.loadedScene, buildIndex = Engine.loadedSceneIndex };
	}
}
