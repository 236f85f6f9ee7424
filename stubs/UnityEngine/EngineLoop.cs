// Stand-in only: the frame loop that the start (player/) and tests drive, doing the Unity player's part: scenes, messages, coroutines, destruction.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		private sealed class Messages
		{
			internal MethodInfo awake, onEnable, start, update, fixedUpdate, onDisable, onDestroy, pause, focus, quit;
		}

		private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		private static readonly List<MonoBehaviour> s_unstarted = new List<MonoBehaviour>();
		private static readonly List<MonoBehaviour> s_updaters = new List<MonoBehaviour>();
		private static readonly List<MonoBehaviour> s_fixedUpdaters = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		private static readonly List<Object> s_destroyQueue = new List<Object>();
		private static readonly List<AsyncOperation> s_operations = new List<AsyncOperation>();
		private static readonly ConcurrentQueue<Action> s_posted = new ConcurrentQueue<Action>();
		private static readonly Dictionary<Type, Messages> s_messages = new Dictionary<Type, Messages>();
		private static readonly Dictionary<string, Action> s_sceneBuilders = new Dictionary<string, Action>();
		private static readonly List<string> s_sceneOrder = new List<string>();
		internal static readonly List<SceneData> s_loadedScenes = new List<SceneData>();
		internal static readonly SceneData dontDestroyOnLoadScene = new SceneData { handle = -1, name = "DontDestroyOnLoad", path = "", buildIndex = -1, loaded = true };
		internal static SceneData activeSceneData;
		internal static bool s_quitRequested;
		private static int s_work;
		private static int s_lastSceneHandle;
		// While the start builds a scene, Awake and OnEnable wait until every object of the scene exists.
		private static List<MonoBehaviour> s_batch;
		private static int s_endOfFramePass;
		private static double s_fixedTime;
		private static bool s_listsDirty;

		// Destroys every object at once and brings the loop back to its starting state.
		public static void Reset()
		{
			s_batch = null;
			// OnDestroy may make new objects (a tween runner...): they go too.
			for (int pass = 0; pass < 10 && s_gameObjects.Exists(go => !go.m_destroyed); pass++)
			{
				foreach (GameObject go in s_gameObjects.ToArray())
				{
					if (!go.m_destroyed && go.m_transform.m_parent == null)
					{
						destroyGameObject(go, false);
					}
				}
			}
			foreach (Object queued in s_destroyQueue)
			{
				queued.m_destroyQueued = false;
			}
			s_gameObjects.Clear();
			s_behaviours.Clear();
			s_unstarted.Clear();
			s_updaters.Clear();
			s_fixedUpdaters.Clear();
			s_coroutines.Clear();
			s_destroyQueue.Clear();
			s_operations.Clear();
			Action ignored;
			while (s_posted.TryDequeue(out ignored))
			{
			}
			s_loadedScenes.Clear();
			activeSceneData = null;
			s_quitRequested = false;
			Input.s_down.Clear();
			s_endOfFramePass = 0;
			s_fixedTime = 0;
			Time.s_time = 0;
			Time.s_deltaTime = 0f;
			Time.s_timeScale = 1f;
			Time.s_fixedDeltaTime = 0.02f;
			Time.s_frameCount = 0;
			Resources.clear();
			Object.forgetCollected();
			PlayerPrefs.reload();
		}

		public static void RegisterScene(string name, Action build)
		{
			if (!s_sceneBuilders.ContainsKey(name))
			{
				s_sceneOrder.Add(name);
			}
			s_sceneBuilders[name] = build;
		}

		// Loads the first scene now; Unity then tells every script that the application is running (not paused, focused).
		public static void LoadScene(string name)
		{
			// Unlike SceneManager.LoadScene in Unity, which completes on the next frame, the scene
			// here is built, awake and enabled before this call returns.
			loadSceneNow(name);
			foreach (MonoBehaviour script in s_behaviours.ToArray())
			{
				if (isAwakeAndActive(script))
				{
					send(script, messagesOf(script).pause, false);
					send(script, messagesOf(script).focus, true);
				}
			}
		}

		// The application goes to the background (true) or comes back (false), as a phone's home button does:
		// every awake, active script hears OnApplicationFocus and OnApplicationPause.
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour script in s_behaviours.ToArray())
			{
				if (isAwakeAndActive(script))
				{
					send(script, messagesOf(script).focus, !paused);
					send(script, messagesOf(script).pause, paused);
				}
			}
		}

		public static void Frame(float deltaTime)
		{
			Time.s_frameCount++;
			runPosted();
			advanceOperations();
			float scaled = deltaTime * Time.s_timeScale;
			Time.s_deltaTime = scaled;
			Time.s_time += scaled;
			runStarts();
			runFixedUpdates();
			Time.s_deltaTime = scaled;
			foreach (MonoBehaviour script in s_updaters.ToArray())
			{
				if (canUpdate(script))
				{
					send(script, messagesOf(script).update, null);
				}
			}
			Input.s_down.Clear();
			resumeCoroutines(false);
			s_endOfFramePass++;
			resumeCoroutines(true);
			s_coroutines.RemoveAll(c => c.m_done);
			while (s_destroyQueue.Count > 0)
			{
				Object[] queued = s_destroyQueue.ToArray();
				s_destroyQueue.Clear();
				foreach (Object obj in queued)
				{
					destroyNow(obj);
				}
			}
			compactLists();
		}

		public static void Post(Action action)
		{
			s_posted.Enqueue(action);
		}

		public static void BeginWork()
		{
			Interlocked.Increment(ref s_work);
		}

		public static void EndWork()
		{
			Interlocked.Decrement(ref s_work);
		}

		public static bool busy
		{
			get { return Volatile.Read(ref s_work) > 0; }
		}

		/// <summary>
		/// Unlike Unity, which goes on to disable and destroy every object after OnApplicationQuit,
		/// this sends only that message and then calls PlayerPrefs.write, so the objects stay until
		/// Reset.
		/// </summary>
		public static void Quit()
		{
			foreach (MonoBehaviour script in s_behaviours.ToArray())
			{
				if (isAwakeAndActive(script))
				{
					send(script, messagesOf(script).quit, null);
				}
			}
			PlayerPrefs.write();
		}

		public static bool quitRequested
		{
			get { return s_quitRequested; }
		}

		public static List<Object> liveObjects()
		{
			List<Object> live = new List<Object>();
			foreach (GameObject go in s_gameObjects)
			{
				if (go.m_destroyed)
				{
					continue;
				}
				live.Add(go);
				foreach (Component component in go.m_components)
				{
					if (!component.m_destroyed)
					{
						live.Add(component);
					}
				}
			}
			return live;
		}

		// ---- scenes

		internal static void loadSceneNow(string name)
		{
			Action build;
			if (!s_sceneBuilders.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			SceneData oldScene = activeSceneData;
			foreach (GameObject go in s_gameObjects.ToArray())
			{
				if (!go.m_destroyed && go.m_transform.m_parent == null && go.m_scene != dontDestroyOnLoadScene)
				{
					destroyGameObject(go, false);
				}
			}
			compactLists();
			foreach (SceneData unloaded in s_loadedScenes.ToArray())
			{
				unloaded.loaded = false;
				guarded(() => SceneManager.raiseUnloaded(new Scene(unloaded)));
			}
			s_loadedScenes.Clear();
			// Unlike Unity, the path is always Assets/Scenes/ plus the name plus .unity, and the
			// build index is the order of RegisterScene calls, not the project's files or build
			// settings.
			SceneData scene = new SceneData
			{
				handle = ++s_lastSceneHandle,
				name = name,
				path = "Assets/Scenes/" + name + ".unity",
				buildIndex = s_sceneOrder.IndexOf(name),
				loaded = true
			};
			s_loadedScenes.Add(scene);
			activeSceneData = scene;
			List<MonoBehaviour> batch = new List<MonoBehaviour>();
			s_batch = batch;
			try
			{
				build();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				s_batch = null;
			}
			foreach (MonoBehaviour script in batch)
			{
				wake(script);
			}
			guarded(() => SceneManager.raiseLoaded(new Scene(oldScene), new Scene(scene)));
		}

		// ---- objects and components

		internal static void registerGameObject(GameObject go)
		{
			s_gameObjects.Add(go);
		}

		internal static Component addComponent(GameObject go, Type type)
		{
			if (go.m_destroyed)
			{
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				return go.m_transform;
			}
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
			{
				Debug.LogError("AddComponent asking for invalid type " + type.Name);
				return null;
			}
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type needed in new[] { required.m_Type0, required.m_Type1, required.m_Type2 })
				{
					if (needed != null && go.findComponent(needed) == null)
					{
						addComponent(go, needed);
					}
				}
			}
			Component component = (Component)Activator.CreateInstance(type, true);
			component.m_gameObject = go;
			go.m_components.Add(component);
			// As in a prefab, every value is in place before any script wakes: the objects made for this
			// component's fields wake (in the order made) once its data is applied.
			List<MonoBehaviour> made = s_batch == null ? new List<MonoBehaviour>() : null;
			if (made != null)
			{
				s_batch = made;
			}
			try
			{
				SceneValues.give(component);
			}
			finally
			{
				if (made != null)
				{
					s_batch = null;
				}
			}
			if (made != null)
			{
				foreach (MonoBehaviour child in made)
				{
					wake(child);
				}
			}
			MonoBehaviour script = component as MonoBehaviour;
			if (script != null && !go.m_isAsset && !component.m_destroyed)
			{
				registerBehaviour(script);
				wake(script);
			}
			return component;
		}

		internal static void registerBehaviour(MonoBehaviour script)
		{
			Messages messages = messagesOf(script);
			s_behaviours.Add(script);
			s_unstarted.Add(script);
			if (messages.update != null)
			{
				s_updaters.Add(script);
			}
			if (messages.fixedUpdate != null)
			{
				s_fixedUpdaters.Add(script);
			}
		}

		// Awake once the object is active in the hierarchy, then OnEnable if enabled.
		internal static void wake(MonoBehaviour script)
		{
			if (s_batch != null)
			{
				s_batch.Add(script);
				return;
			}
			GameObject go = script.m_gameObject;
			if (script.m_destroyed || go.m_isAsset || !go.activeInHierarchy)
			{
				return;
			}
			if (!script.m_awoken)
			{
				script.m_awoken = true;
				send(script, messagesOf(script).awake, null);
			}
			if (script.m_enabled && !script.m_enabledCalled && !script.m_destroyed && go.activeInHierarchy)
			{
				script.m_enabledCalled = true;
				send(script, messagesOf(script).onEnable, null);
			}
		}

		internal static void refreshEnabled(MonoBehaviour script)
		{
			if (script.m_gameObject == null || script.m_gameObject.m_isAsset || script.m_destroyed)
			{
				return;
			}
			if (script.m_enabled)
			{
				wake(script);
			}
			else if (script.m_enabledCalled)
			{
				script.m_enabledCalled = false;
				send(script, messagesOf(script).onDisable, null);
			}
		}

		// After SetActive or SetParent: wakes or disables the scripts whose object changed its active state.
		internal static void refreshActive(GameObject go)
		{
			if (go.m_isAsset || go.m_destroyed)
			{
				return;
			}
			bool active = go.activeInHierarchy;
			if (active == go.m_activeCached)
			{
				return;
			}
			go.m_activeCached = active;
			foreach (Component component in go.m_components.ToArray())
			{
				MonoBehaviour script = component as MonoBehaviour;
				if (script == null)
				{
					continue;
				}
				if (active)
				{
					wake(script);
				}
				else
				{
					if (script.m_enabledCalled)
					{
						script.m_enabledCalled = false;
						send(script, messagesOf(script).onDisable, null);
					}
					killCoroutines(script);
				}
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
			{
				refreshActive(child.gameObject);
			}
		}

		internal static void queueDestroy(Object obj)
		{
			s_destroyQueue.Add(obj);
		}

		internal static void destroyNow(Object obj)
		{
			if (Object.isNull(obj))
			{
				return;
			}
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null)
			{
				destroyGameObject(go, true);
			}
			else if (component != null)
			{
				// Unity logs an error when asked to destroy a Transform, but here the call just
				// returns.
				if (component is Transform)
				{
					return;
				}
				destroyComponent(component);
				GameObject owner = component.m_gameObject;
				for (int i = 0; i < owner.m_components.Count; i++)
				{
					if (ReferenceEquals(owner.m_components[i], component))
					{
						owner.m_components.RemoveAt(i);
						break;
					}
				}
			}
			else
			{
				obj.m_destroyed = true;
				Object.forgetId(obj.m_id);
			}
		}

		private static void destroyGameObject(GameObject go, bool detach)
		{
			if (go.m_destroyed)
			{
				return;
			}
			if (detach)
			{
				go.m_transform.detach();
			}
			foreach (Component component in go.m_components.ToArray())
			{
				destroyComponent(component);
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
			{
				destroyGameObject(child.gameObject, false);
			}
			go.m_destroyed = true;
			go.m_activeCached = false;
			Object.forgetId(go.m_id);
			s_listsDirty = true;
		}

		private static void destroyComponent(Component component)
		{
			if (component.m_destroyed)
			{
				return;
			}
			MonoBehaviour script = component as MonoBehaviour;
			if (script != null)
			{
				if (script.m_enabledCalled)
				{
					script.m_enabledCalled = false;
					send(script, messagesOf(script).onDisable, null);
				}
				killCoroutines(script);
				if (script.m_awoken)
				{
					send(script, messagesOf(script).onDestroy, null);
				}
			}
			component.m_destroyed = true;
			Object.forgetId(component.m_id);
			s_listsDirty = true;
		}

		private static void compactLists()
		{
			if (!s_listsDirty)
			{
				return;
			}
			s_listsDirty = false;
			s_gameObjects.RemoveAll(go => go.m_destroyed);
			s_behaviours.RemoveAll(script => script.m_destroyed);
			s_unstarted.RemoveAll(script => script.m_destroyed || script.m_started);
			s_updaters.RemoveAll(script => script.m_destroyed);
			s_fixedUpdaters.RemoveAll(script => script.m_destroyed);
		}

		// ---- Instantiate

		internal static Object instantiate(Object original, Transform parent)
		{
			if (Object.isNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceObject = original as GameObject;
			Component sourceComponent = original as Component;
			if (sourceObject == null && sourceComponent == null)
			{
				return copyAsset(original);
			}
			if (sourceObject == null)
			{
				sourceObject = sourceComponent.gameObject;
			}
			bool asset = parent != null && parent.gameObject.m_isAsset;
			Dictionary<int, Object> remap = new Dictionary<int, Object>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			List<GameObject> created = new List<GameObject>();
			GameObject root = cloneTree(sourceObject, parent, asset, remap, pairs, created);
			root.name = sourceObject.name + "(Clone)";
			if (parent == null)
			{
				root.m_transform.m_localPosition = sourceObject.m_transform.position;
				root.m_transform.m_localRotation = sourceObject.m_transform.rotation;
			}
			Serializer.Context context = new Serializer.Context { clone = true, remap = remap, owner = root };
			foreach (KeyValuePair<Component, Component> pair in pairs)
			{
				Serializer.readObject(Serializer.writeObject(pair.Key, pair.Key.GetType(), context, 0), pair.Value, pair.Value.GetType(), context, 0);
			}
			foreach (GameObject go in created)
			{
				go.m_activeCached = !asset && go.activeInHierarchy;
			}
			if (!asset)
			{
				foreach (KeyValuePair<Component, Component> pair in pairs)
				{
					MonoBehaviour script = pair.Value as MonoBehaviour;
					if (script != null)
					{
						registerBehaviour(script);
					}
				}
				foreach (KeyValuePair<Component, Component> pair in pairs)
				{
					MonoBehaviour script = pair.Value as MonoBehaviour;
					if (script != null)
					{
						wake(script);
					}
				}
			}
			Object result;
			if (sourceComponent != null && remap.TryGetValue(sourceComponent.m_id, out result))
			{
				return result;
			}
			return root;
		}

		private static GameObject cloneTree(GameObject source, Transform parent, bool asset, Dictionary<int, Object> remap,
			List<KeyValuePair<Component, Component>> pairs, List<GameObject> created)
		{
			GameObject copy = new GameObject(source.name, parent, asset);
			copy.m_activeSelf = source.m_activeSelf;
			created.Add(copy);
			remap[source.m_id] = copy;
			remap[source.m_transform.m_id] = copy.m_transform;
			copy.m_transform.copyValues(source.m_transform);
			foreach (Component component in source.m_components.ToArray())
			{
				if (component is Transform || component.m_destroyed)
				{
					continue;
				}
				Component clone = (Component)Activator.CreateInstance(component.GetType(), true);
				clone.m_gameObject = copy;
				Behaviour behaviour = component as Behaviour;
				if (behaviour != null)
				{
					((Behaviour)clone).m_enabled = behaviour.m_enabled;
				}
				copy.m_components.Add(clone);
				remap[component.m_id] = clone;
				pairs.Add(new KeyValuePair<Component, Component>(component, clone));
			}
			foreach (Transform child in source.m_transform.m_children.ToArray())
			{
				cloneTree(child.gameObject, copy.m_transform, asset, remap, pairs, created);
			}
			return copy;
		}

		// A ScriptableObject is copied field by field; other engine assets (materials, textures) member by member.
		private static Object copyAsset(Object original)
		{
			Object copy;
			if (original is ScriptableObject)
			{
				copy = ScriptableObject.CreateInstance(original.GetType());
				Serializer.Context context = new Serializer.Context { clone = true };
				Serializer.readObject(Serializer.writeObject(original, original.GetType(), context, 0), copy, copy.GetType(), context, 0);
			}
			else
			{
				// MemberwiseClone is shallow, so arrays and other reference members stay shared
				// with the original, whereas Unity's Instantiate gives the copy its own data.
				MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
				copy = (Object)memberwise.Invoke(original, null);
				copy.assignNewId();
			}
			copy.name = original.name + "(Clone)";
			return copy;
		}

		// ---- messages

		private static Messages messagesOf(MonoBehaviour script)
		{
			Type type = script.GetType();
			Messages messages;
			if (!s_messages.TryGetValue(type, out messages))
			{
				messages = new Messages
				{
					awake = findMessage(type, "Awake", 0),
					onEnable = findMessage(type, "OnEnable", 0),
					start = findMessage(type, "Start", 0),
					update = findMessage(type, "Update", 0),
					fixedUpdate = findMessage(type, "FixedUpdate", 0),
					onDisable = findMessage(type, "OnDisable", 0),
					onDestroy = findMessage(type, "OnDestroy", 0),
					pause = findMessage(type, "OnApplicationPause", 1),
					focus = findMessage(type, "OnApplicationFocus", 1),
					quit = findMessage(type, "OnApplicationQuit", 0)
				};
				s_messages[type] = messages;
			}
			return messages;
		}

		// Messages are found by name on public or private instance methods, the class's own first, then its bases'.
		private static MethodInfo findMessage(Type type, string name, int parameters)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.Name == name && !method.IsGenericMethodDefinition && method.GetParameters().Length == parameters)
					{
						return method;
					}
				}
			}
			return null;
		}

		// A script's exception is logged and the loop goes on, as in Unity.
		private static void send(MonoBehaviour script, MethodInfo method, object argument)
		{
			if (method == null)
			{
				return;
			}
			try
			{
				object result = method.Invoke(script, argument == null ? null : new[] { argument });
				IEnumerator routine = result as IEnumerator;
				if (routine != null)
				{
					startCoroutine(script, routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}

		private static void guarded(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		private static bool isAwakeAndActive(MonoBehaviour script)
		{
			return script.m_awoken && !script.m_destroyed && script.m_gameObject.activeInHierarchy;
		}

		private static bool canUpdate(MonoBehaviour script)
		{
			return script.m_started && script.m_enabled && !script.m_destroyed && script.m_gameObject.m_activeCached;
		}

		private static bool isPendingDestroy(MonoBehaviour script)
		{
			if (script.m_destroyQueued)
			{
				return true;
			}
			for (Transform t = script.transform; t != null; t = t.m_parent)
			{
				if (t.gameObject.m_destroyQueued)
				{
					return true;
				}
			}
			return false;
		}

		// ---- the frame's phases

		private static void runPosted()
		{
			int count = s_posted.Count;
			Action action;
			while (count-- > 0 && s_posted.TryDequeue(out action))
			{
				guarded(action);
			}
		}

		internal static void addOperation(AsyncOperation operation)
		{
			s_operations.Add(operation);
		}

		private static void advanceOperations()
		{
			foreach (AsyncOperation operation in s_operations.ToArray())
			{
				bool done;
				try
				{
					done = operation.advance();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					operation.m_isDone = true;
					done = true;
				}
				if (done)
				{
					s_operations.Remove(operation);
				}
			}
		}

		// Start runs once, before the first Update, for enabled scripts on active objects that are not being destroyed.
		private static void runStarts()
		{
			foreach (MonoBehaviour script in s_unstarted.ToArray())
			{
				if (script.m_started || script.m_destroyed || !script.m_awoken || !script.m_enabled || !script.m_gameObject.activeInHierarchy || isPendingDestroy(script))
				{
					continue;
				}
				script.m_started = true;
				send(script, messagesOf(script).start, null);
			}
			s_unstarted.RemoveAll(script => script.m_started || script.m_destroyed);
		}

		// Fixed steps of scaled time; inside FixedUpdate, deltaTime is the fixed step.
		private static void runFixedUpdates()
		{
			float step = Time.s_fixedDeltaTime;
			// Unlike Unity, which stops catching up once Time.maximumDeltaTime is used up, every
			// whole step up to the scaled time runs: one 1-second frame at the 0.02 step gives 50
			// FixedUpdate rounds.
			while (step > 0f && s_fixedTime + step <= Time.s_time + 1e-9)
			{
				s_fixedTime += step;
				Time.s_deltaTime = step;
				foreach (MonoBehaviour script in s_fixedUpdaters.ToArray())
				{
					if (canUpdate(script))
					{
						send(script, messagesOf(script).fixedUpdate, null);
					}
				}
			}
		}

		// ---- coroutines

		internal static Coroutine startCoroutine(MonoBehaviour host, IEnumerator routine)
		{
			if (routine == null)
			{
				Debug.LogError("Coroutine couldn't be started because the routine is null.");
				return null;
			}
			if (host.m_destroyed || host.m_gameObject.m_isAsset || !host.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + host.name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(host, routine);
			if (host.m_coroutines == null)
			{
				host.m_coroutines = new List<Coroutine>();
			}
			host.m_coroutines.Add(coroutine);
			s_coroutines.Add(coroutine);
			step(coroutine);
			return coroutine;
		}

		internal static void stopCoroutine(Coroutine coroutine)
		{
			if (coroutine != null)
			{
				finish(coroutine);
			}
		}

		private static void step(Coroutine coroutine)
		{
			bool more;
			try
			{
				more = coroutine.m_routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more || coroutine.m_done)
			{
				finish(coroutine);
				return;
			}
			coroutine.m_waitFor = coroutine.m_routine.Current;
			coroutine.m_waitFrame = Time.s_frameCount;
			coroutine.m_waitTime = Time.s_time;
			coroutine.m_waitEndOfFrame = s_endOfFramePass;
		}

		private static void finish(Coroutine coroutine)
		{
			coroutine.m_done = true;
			if (coroutine.m_host.m_coroutines != null)
			{
				coroutine.m_host.m_coroutines.Remove(coroutine);
			}
		}

		private static void killCoroutines(MonoBehaviour script)
		{
			if (script.m_coroutines == null)
			{
				return;
			}
			foreach (Coroutine coroutine in script.m_coroutines)
			{
				coroutine.m_done = true;
			}
			script.m_coroutines.Clear();
		}

		private static void resumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine coroutine in s_coroutines.ToArray())
			{
				if (coroutine.m_done)
				{
					continue;
				}
				MonoBehaviour host = coroutine.m_host;
				if (host.m_destroyed || !host.m_gameObject.m_activeCached)
				{
					finish(coroutine);
					continue;
				}
				bool waitsForEnd = coroutine.m_waitFor is WaitForEndOfFrame;
				if (endOfFrame ? waitsForEnd && coroutine.m_waitEndOfFrame < s_endOfFramePass : !waitsForEnd && ready(coroutine))
				{
					step(coroutine);
				}
			}
		}

		private static bool ready(Coroutine coroutine)
		{
			if (Time.s_frameCount <= coroutine.m_waitFrame)
			{
				return false;
			}
			object waitFor = coroutine.m_waitFor;
			WaitForSeconds seconds = waitFor as WaitForSeconds;
			if (seconds != null)
			{
				return Time.s_time + 1e-6 >= coroutine.m_waitTime + seconds.m_seconds;
			}
			AsyncOperation operation = waitFor as AsyncOperation;
			if (operation != null)
			{
				return operation.m_isDone;
			}
			Coroutine other = waitFor as Coroutine;
			if (other != null)
			{
				return other.m_done;
			}
			// Anything else yielded waits exactly one frame, whereas Unity runs a yielded
			// IEnumerator as a nested coroutine and resumes WaitForFixedUpdate after the fixed
			// step.
			return true;
		}
	}
}
