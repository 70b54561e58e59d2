// Stand-in for the UnityEngine engine: objects, components, cameras, renderers, time, scenes and volumes,
// with only the members that the plugin and the example's host part call. Time.RunFrame, the host's
// player loop, is the one stand-in-only call.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661 // == compares like Unity's: a destroyed object equals null
    public class Object
    {
        private static readonly List<Object> s_live = new List<Object>();
        private static int s_nextInstanceId;
        private readonly int _instanceId = ++s_nextInstanceId;
        private bool _destroyed;

        public Object() => s_live.Add(this);

        public int GetInstanceID() => _instanceId;

        public static implicit operator bool(Object obj) => (object)obj != null && !obj._destroyed;
        public static bool operator ==(Object a, Object b) => (!a && !b) || ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return s_live.OfType<T>().ToArray();
        }

        /// <summary>
        /// Destruction happens at once here, with OnDestroy sent immediately; Unity delays actual
        /// destruction until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
            {
                return;
            }
            obj._destroyed = true;
            s_live.Remove(obj);
            if (obj is GameObject gameObject)
            {
                gameObject.components.ForEach(Destroy);
            }
            else
            {
                obj.SendMessage("OnDestroy");
            }
        }

        // Stand-in scene loads destroy nothing, so every object is kept as this asks.
        public static void DontDestroyOnLoad(Object target) { }

        internal void SendMessage(string methodName)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }
#pragma warning restore CS0660, CS0661

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string name;
        public bool isStatic;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            component.SendMessage("Awake");
            return component;
        }

        public T GetComponent<T>() => components.Where(c => c).OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        /// <summary>
        /// forward and up are plain fields that are set independently here, while Unity derives
        /// them from the transform's rotation.
        /// </summary>
        public Vector3 forward = new Vector3(0f, 0f, 1f);
        public Vector3 up = new Vector3(0f, 1f, 0f);
        public Vector3 right => Vector3.Cross(up, forward);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public Vector3 size = new Vector3(1f, 1f, 1f); // the mesh's size; bounds sit around the transform

        public Material sharedMaterial
        {
            get => sharedMaterials.FirstOrDefault();
            set => sharedMaterials = new[] { value };
        }

        public Bounds bounds => new Bounds(transform.position, size);
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        public bool enableInstancing;
    }

    public class MaterialPropertyBlock { }

    public static class Shader
    {
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float aspect = 16f / 9f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public CameraType cameraType = CameraType.Game;

        /// <summary>
        /// The first enabled camera found counts as main here, while Unity's Camera.main takes only
        /// an enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectsByType<Camera>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault(c => c.enabled);

        // The camera that is rendering now: the host sets it while it renders.
        public static Camera current { get; set; }
    }

    public class Rigidbody : Component
    {
        public Vector3 position => transform.position;
    }

    public class Collider : Component
    {
        public Vector3 size = new Vector3(1f, 1f, 1f);

        public Bounds bounds => new Bounds(transform.position, size);
    }

    public class Terrain : Behaviour
    {
        public float heightmapPixelError = 5f;
        public bool drawInstanced;

        public static Terrain[] activeTerrains => FindObjectsByType<Terrain>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        // Stand-in only: the host's player loop for one frame of the given length.
        public static void RunFrame(float seconds)
        {
            // Start, OnEnable and FixedUpdate are never called by this loop, unlike Unity's player
            // loop, which runs Start once before a behaviour's first Update.
            deltaTime = seconds;
            time += seconds;
            frameCount++;
            foreach (string methodName in new[] { "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour behaviour in Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                {
                    if (behaviour && behaviour.enabled)
                    {
                        behaviour.SendMessage(methodName);
                    }
                }
            }
        }
    }

    public static class Application
    {
        private static readonly Dictionary<LogType, StackTraceLogType> s_stackTraceLogTypes = new Dictionary<LogType, StackTraceLogType>();

        public static bool isPlaying => true;

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) => s_stackTraceLogTypes[logType] = stackTraceType;

        public static StackTraceLogType GetStackTraceLogType(LogType logType)
        {
            return s_stackTraceLogTypes.TryGetValue(logType, out StackTraceLogType type) ? type : StackTraceLogType.ScriptOnly;
        }
    }

    public enum LogType { Error, Warning = 2, Log }
    public enum StackTraceLogType { None, ScriptOnly, Full }
    public enum CameraType { Game = 1 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// Here loading only raises sceneLoaded at once and destroys nothing; Unity's LoadScene
        /// finishes the load on the next frame and, in Single mode, destroys the old scene's
        /// objects.
        /// </summary>
        public static void LoadScene(string sceneName) => sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile sharedProfile;
    }

    public class VolumeProfile
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class VolumeComponent
    {
        public bool active = true;
    }
}
