// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode): scenes are built in code by the start (EngineLoop.RegisterScene); a load replaces all but DontDestroyOnLoad objects.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		internal SceneData m_data;

		internal Scene(SceneData data)
		{
			m_data = data;
		}

		public int handle
		{
			get { return m_data == null ? 0 : m_data.handle; }
		}

		public string name
		{
			get { return m_data == null ? null : m_data.name; }
		}

		public string path
		{
			get { return m_data == null ? null : m_data.path; }
		}

		public int buildIndex
		{
			get { return m_data == null ? -1 : m_data.buildIndex; }
		}

		public bool isLoaded
		{
			get { return m_data != null && m_data.loaded; }
		}

		public bool IsValid()
		{
			return m_data != null && m_data.loaded;
		}
	}

	public static class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;

		public static int sceneCount
		{
			get { return EngineLoop.s_loadedScenes.Count; }
		}

		public static Scene GetActiveScene()
		{
			return new Scene(EngineLoop.activeSceneData);
		}

		public static Scene GetSceneAt(int index)
		{
			return new Scene(EngineLoop.s_loadedScenes[index]);
		}

		// Loads on the next frame, as Unity does.
		public static void LoadScene(string sceneName)
		{
			LoadSceneAsync(sceneName);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			SceneLoadOperation operation = new SceneLoadOperation(sceneName);
			EngineLoop.addOperation(operation);
			return operation;
		}

		internal static void raiseUnloaded(Scene scene)
		{
			if (sceneUnloaded != null)
			{
				sceneUnloaded(scene);
			}
		}

		internal static void raiseLoaded(Scene oldScene, Scene newScene)
		{
			if (activeSceneChanged != null)
			{
				activeSceneChanged(oldScene, newScene);
			}
			if (sceneLoaded != null)
			{
				// This always reports LoadSceneMode.Single, because a load here replaces
				// everything; Unity passes the mode the load was started with, which can be
				// Additive.
				sceneLoaded(newScene, LoadSceneMode.Single);
			}
		}
	}

	// Loading takes one frame and holds at 0.9; the scene activates on the first frame after that when allowSceneActivation is true.
	internal sealed class SceneLoadOperation : AsyncOperation
	{
		private readonly string m_sceneName;

		internal SceneLoadOperation(string sceneName)
		{
			m_sceneName = sceneName;
		}

		internal override bool advance()
		{
			if (Time.frameCount <= m_startFrame)
			{
				return false;
			}
			m_progress = 0.9f;
			if (!allowSceneActivation)
			{
				return false;
			}
			EngineLoop.loadSceneNow(m_sceneName);
			m_progress = 1f;
			m_isDone = true;
			return true;
		}
	}
}

namespace UnityEngine
{
	internal sealed class SceneData
	{
		internal int handle;
		internal string name;
		internal string path;
		internal int buildIndex;
		internal bool loaded;
	}
}
