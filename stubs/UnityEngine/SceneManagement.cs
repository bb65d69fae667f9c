// Stand-in for Unity's engine: SceneManager (loading a scene drops every root object not kept by DontDestroyOnLoad).
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			System.Console.WriteLine("Loading scene: " + sceneName);
			foreach (var go in EngineHost.s_Objects.ToArray())
				if ((object)go.transform.m_Parent == null && !go.m_Keep) Object.Destroy(go);
		}
	}
}
