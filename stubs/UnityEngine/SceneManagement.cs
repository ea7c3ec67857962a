// Stand-in for the Unity engine's scene loading (UnityEngine.SceneManagement). Scenes are not
// written here: loading one destroys every object that is not DontDestroyOnLoad and makes it the
// active scene; the game's own code (AppController) then creates the scene's objects.
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		private static Scene _active;

		public static Scene GetActiveScene() => _active;

		/// <summary>Unloads the current scene's objects at once.</summary>
		public static void LoadScene(string sceneName)
		{
			foreach (GameObject go in Engine.Objects.Where(g => g.transform.parent == null && !g.DontDestroy).ToList())
			{
				Engine.DestroyNow(go);
			}
			_active = new Scene { name = sceneName };
		}

		/// <summary>Loads at the start of the next frame; the operation is done then.</summary>
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			var op = new AsyncOperation();
			Engine.NextFrame(() =>
			{
				try
				{
					LoadScene(sceneName);
				}
				finally
				{
					op.Finish();
				}
			});
			return op;
		}

		internal static void ResetState()
		{
			_active = default(Scene);
		}
	}
}
