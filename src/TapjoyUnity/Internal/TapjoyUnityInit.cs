/*
 * Bridges Unity's scene manager and JSON serializer into the Tapjoy plugin's UnityDependency
 * hooks. A static flag makes only the first instance's Awake do the setup, so later instances add
 * no duplicate scene event handlers. Each scene event and query converts Unity's Scene into a
 * SceneCompat snapshot through Wrap before handing it on.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using TapjoyUnity.Internal.UnityCompat;

namespace TapjoyUnity.Internal
{
	public sealed class TapjoyUnityInit : MonoBehaviour
	{
		static bool initialized = false;

		void Awake()
		{
			if (!initialized)
			{
				initialized = true;

                ApiBindingAndroid.Install();

                // Register Unity Scene Management and Serialization helpers
                SceneManager.activeSceneChanged += (oldScene, newScene) => {
                    UnityDependency.OnActiveSceneChanged(Wrap(oldScene), Wrap(newScene));
                };
                SceneManager.sceneLoaded += (scene, mode) => {
                    // The load mode enum is passed on as its integer value.
                    UnityDependency.OnSceneLoaded(Wrap(scene), (int)mode);
                };
                SceneManager.sceneUnloaded += scene => {
                    UnityDependency.OnSceneUnloaded(Wrap(scene));
                };
                UnityDependency.sceneCount = () => SceneManager.sceneCount;
                UnityDependency.GetActiveScene = () => {
                    var activeScene = SceneManager.GetActiveScene();
                    return Wrap(activeScene);
                };
                UnityDependency.GetSceneAt = (int index) => {
                    var scene = SceneManager.GetSceneAt(index);
                    return Wrap(scene);
                };
                UnityDependency.ToJson = JsonUtility.ToJson;
            }
        }

        /// <summary>
        /// Copies validity, build index, name and path as they are at the time of the call.
        /// </summary>
        private static SceneCompat Wrap(Scene scene)
        {
            return new SceneCompat(scene, scene.IsValid(), scene.buildIndex, scene.name, scene.path);
        }
    }
}
