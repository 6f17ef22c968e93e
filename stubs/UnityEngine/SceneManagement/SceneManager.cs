// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode). Scenes are not assets here: the host
// registers a builder per scene name (RegisterSceneBuilder). Loading (in Single mode, the only one the game uses)
// happens at the start of the next frame: it destroys every object not kept by DontDestroyOnLoad, makes the new scene
// active, runs its builder (the objects it creates belong to the scene), then calls Awake/OnEnable on the scene's
// objects in execution order, then sceneLoaded; Start follows before their first Update.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    internal sealed class SceneData
    {
        private static int s_NextHandle;

        public readonly string name;
        public readonly int handle = ++s_NextHandle;

        public SceneData(string name)
        {
            this.name = name;
        }
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_Data;

        internal Scene(SceneData data)
        {
            m_Data = data;
        }

        public string name => m_Data?.name;

        public int handle => m_Data?.handle ?? 0;

        public GameObject[] GetRootGameObjects() =>
            m_Data == null ? new GameObject[0] : EngineLoop.SceneObjects(m_Data).Where(go => go.m_Transform.m_Parent == null).ToArray();

        public bool Equals(Scene other) => m_Data == other.m_Data;

        public override bool Equals(object obj) => obj is Scene other && Equals(other);

        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        private sealed class PendingLoad
        {
            public string registeredName;
            public LoadSceneMode mode;
            public AsyncOperation operation;
        }

        private static readonly List<string> s_BuilderNames = new List<string>();
        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        private static readonly List<SceneData> s_Loaded = new List<SceneData>();
        private static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        private static SceneData s_Active;
        private static SceneData s_DontDestroyOnLoad;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            ResetScenes();
        }

        // The scene that new objects go to when no scene is loading: the one made at start, until a scene is loaded.
        internal static SceneData ActiveSceneData => s_Active;

        internal static SceneData DontDestroyOnLoadScene =>
            s_DontDestroyOnLoad ??= new SceneData("DontDestroyOnLoad");

        // Registers the code that creates a scene's objects, under the name that LoadScene is given
        // (e.g. "Scenes/MainMenu/MainMenu"); loading by the last part of that path ("MainMenu") works too.
        public static void RegisterSceneBuilder(string name, Action builder)
        {
            if (!s_Builders.ContainsKey(name)) s_BuilderNames.Add(name);
            s_Builders[name] = builder;
        }

        public static Scene GetActiveScene() => new Scene(s_Active);

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            string registered = Resolve(sceneName);
            if (registered == null)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been registered with SceneManager.RegisterSceneBuilder");
                return null;
            }
            var load = new PendingLoad { registeredName = registered, mode = mode, operation = new AsyncOperation() };
            s_Pending.Add(load);
            return load.operation;
        }

        private static string Resolve(string sceneName)
        {
            if (s_Builders.ContainsKey(sceneName)) return sceneName;
            string shortName = ShortName(sceneName);
            return s_BuilderNames.FirstOrDefault(n => ShortName(n) == shortName);
        }

        private static string ShortName(string path)
        {
            int slash = path.LastIndexOf('/');
            string name = slash < 0 ? path : path.Substring(slash + 1);
            return name.EndsWith(".unity") ? name.Substring(0, name.Length - 6) : name;
        }

        internal static void ProcessPendingLoads()
        {
            while (s_Pending.Count > 0)
            {
                PendingLoad load = s_Pending[0];
                s_Pending.RemoveAt(0);
                Load(load);
            }
        }

        private static void Load(PendingLoad load)
        {
            foreach (GameObject go in EngineLoop.s_Objects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_Scene != s_DontDestroyOnLoad)
                    EngineLoop.DestroyNow(go);
            foreach (SceneData old in s_Loaded.ToArray())
            {
                s_Loaded.Remove(old);
                sceneUnloaded?.Invoke(new Scene(old));
            }

            var scene = new SceneData(ShortName(load.registeredName));
            s_Loaded.Add(scene);
            SceneData previous = s_Active;
            s_Active = scene;
            activeSceneChanged?.Invoke(new Scene(previous), new Scene(scene));

            SceneData outerLoading = EngineLoop.s_LoadingScene;
            EngineLoop.s_LoadingScene = scene;
            EngineLoop.s_SuspendAwake++;
            try
            {
                s_Builders[load.registeredName]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                EngineLoop.s_SuspendAwake--;
                EngineLoop.s_LoadingScene = outerLoading;
            }
            if (EngineLoop.s_SuspendAwake == 0) EngineLoop.AwakePending();

            try
            {
                load.operation.Complete();
                sceneLoaded?.Invoke(new Scene(scene), load.mode);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void ResetScenes()
        {
            s_Loaded.Clear();
            s_Pending.Clear();
            s_DontDestroyOnLoad = null;
            s_Active = new SceneData("Untitled");
            s_Loaded.Add(s_Active);
        }
    }
}
