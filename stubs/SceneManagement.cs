// Stand-in for UnityEngine.SceneManagement: scenes are built by the host (EngineLoop.SceneBuilder).
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>
		/// Outside a frame this loads at once; Unity waits a frame.
		/// </summary>
		public static void LoadScene(string sceneName) { EngineLoop.LoadScene(sceneName); }

		internal static void RaiseSceneLoaded(string sceneName)
		{
			if (sceneLoaded != null)
				sceneLoaded(new Scene { name = sceneName }, LoadSceneMode.Single);
		}
	}
}
