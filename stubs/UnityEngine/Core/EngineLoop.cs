// Stand-in for the Unity player loop, driven by the host (launcher or tests): one RunFrame is one frame
// (scene loads, pending Start, FixedUpdate, Update, coroutines, LateUpdate, the cameras' render messages,
// end-of-frame coroutines, deferred Destroy, then Time advances). Also holds the object lifecycle
// (Awake/OnEnable/OnDisable/OnDestroy), ordered by [DefaultExecutionOrder] then creation order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        // Live GameObjects of every scene, in creation order (prefab templates are not here).
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        // Components with Update, LateUpdate or FixedUpdate, sorted by execution order then creation order.
        private static readonly List<Component> s_Updatables = new List<Component>();
        private static readonly List<Component> s_Snapshot = new List<Component>();
        private static readonly List<Component> s_PendingStart = new List<Component>();
        private static readonly List<Component> s_StartBatch = new List<Component>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<KeyValuePair<Object, double>> s_TimedDestroy = new List<KeyValuePair<Object, double>>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly Comparison<Component> s_ByOrder = CompareOrder;
        private static readonly Predicate<GameObject> s_GameObjectGone = go => go.m_Destroyed;
        private static readonly Predicate<Component> s_ComponentGone = c => c.m_Destroyed;
        private static readonly Predicate<Coroutine> s_CoroutineDone = c => c.m_Done;

        private static int s_NextSeq;
        internal static bool s_NeedsCompact;
        // While above zero, new and activated components wait for their Awake/OnEnable (scene building, cloning).
        internal static int s_SuspendAwake;
        // While above zero, new GameObjects are prefab templates that belong to no scene.
        internal static int s_TemplateDepth;
        internal static SceneData s_LoadingScene;
        // Whether this frame's Update has run: an input set after it counts for the next frame.
        internal static bool s_UpdateDone;

        public static bool QuitRequested { get; internal set; }

        internal static SceneData CreationScene => s_TemplateDepth > 0 ? null : s_LoadingScene ?? SceneManager.ActiveSceneData;

        public static void RunFrame()
        {
            s_UpdateDone = false;
            SceneManager.ProcessPendingLoads();
            RunPendingStarts();

            double frameEnd = Time.s_Time + Time.deltaTime;
            float fixedStep = Time.fixedDeltaTime;
            if (fixedStep > 0f)
            {
                // Every fixed step that fits before this frame's end runs now, bounded only by
                // deltaTime; Unity also caps this catch-up with Time.maximumDeltaTime.
                while (Time.s_FixedTime + fixedStep <= frameEnd + 1e-9)
                {
                    Time.s_FixedTime += fixedStep;
                    Time.s_InFixedStep = true;
                    try { CallFrameMessage(2); }
                    finally { Time.s_InFixedStep = false; }
                }
            }

            CallFrameMessage(0);
            s_UpdateDone = true;
            ResumeCoroutines(false);
            CallFrameMessage(1);
            Camera.RenderAll();
            ResumeCoroutines(true);
            // Deferred destroys run here, after the cameras' render messages and the end-of-frame
            // coroutines, whereas Unity destroys objects after the current Update loop but before
            // rendering.
            ProcessDestroys();

            Time.Advance();
            s_UpdateDone = false;
            if (s_NeedsCompact) Compact();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        public static void RunUntilDone(IEnumerator routine)
        {
            var co = new Coroutine(null, routine);
            s_Coroutines.Add(co);
            co.Step();
            while (!co.m_Done) RunFrame();
            if (co.m_Error != null) ExceptionDispatchInfo.Capture(co.m_Error).Throw();
        }

        public static void Reset()
        {
            for (int i = s_Objects.Count - 1; i >= 0; i--)
            {
                GameObject go = s_Objects[i];
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
            }
            for (int i = s_Objects.Count - 1; i >= 0; i--)
                if (!s_Objects[i].m_Destroyed) DestroyNow(s_Objects[i]);
            s_Objects.Clear();
            s_Updatables.Clear();
            s_PendingStart.Clear();
            s_PendingDestroy.Clear();
            s_TimedDestroy.Clear();
            foreach (Coroutine co in s_Coroutines.ToArray()) co.Finish();
            s_Coroutines.Clear();
            s_SuspendAwake = 0;
            s_TemplateDepth = 0;
            s_LoadingScene = null;
            s_NeedsCompact = false;
            s_UpdateDone = false;
            QuitRequested = false;
            SceneManager.ResetScenes();
            Resources.ClearCache();
            Time.ResetTime();
            Input.ResetState();
            Random.InitState(0);
        }

        // ---- registration and activation ----

        internal static void RegisterGameObject(GameObject go)
        {
            if (go.m_Scene != null) s_Objects.Add(go);
        }

        internal static void OnComponentAdded(Component c)
        {
            c.m_Seq = ++s_NextSeq;
            c.m_Messages = MessageTable.For(c.GetType());
            GameObject go = c.m_GameObject;
            if (s_SuspendAwake == 0 && go.activeInHierarchy) ActivateComponent(c);
        }

        // Brings every component of go's subtree to the state its active flags ask for (Awake, OnEnable, OnDisable).
        internal static void UpdateActivation(GameObject go)
        {
            if (go.m_Scene == null || s_SuspendAwake > 0) return;
            ApplyActivation(go);
        }

        private static void ApplyActivation(GameObject go)
        {
            if (go.m_Destroyed) return;
            List<Component> components = go.m_Components;
            for (int i = 0; i < components.Count; i++)
            {
                Component c = components[i];
                if (c.m_Destroyed) continue;
                if (go.activeInHierarchy) ActivateComponent(c);
                else DeactivateComponent(c);
            }
            if (!go.activeInHierarchy) StopCoroutines(go);
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++) ApplyActivation(children[i].m_GameObject);
        }

        internal static void UpdateEnabled(Behaviour b)
        {
            GameObject go = b.m_GameObject;
            if (go == null || b.m_Destroyed || s_SuspendAwake > 0 || !go.activeInHierarchy || !b.m_Awoken) return;
            if (b.enabled) ActivateComponent(b);
            else DeactivateComponent(b);
        }

        private static void ActivateComponent(Component c)
        {
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                if (c.m_Messages.HasFrameMessages) AddUpdatable(c);
                Call(c.m_Messages.Awake, c);
                if (c.m_Destroyed || c.m_Dying || !c.m_GameObject.activeInHierarchy) return;
            }
            if (c.IsEnabled && !c.m_EnabledState)
            {
                c.m_EnabledState = true;
                if (!c.m_Started && !c.m_PendingStart)
                {
                    c.m_PendingStart = true;
                    s_PendingStart.Add(c);
                }
                Call(c.m_Messages.OnEnable, c);
            }
        }

        private static void DeactivateComponent(Component c)
        {
            if (!c.m_EnabledState) return;
            c.m_EnabledState = false;
            Call(c.m_Messages.OnDisable, c);
        }

        // Awake and OnEnable for every active component still waiting for them (a freshly built scene's),
        // in execution order then creation order.
        internal static void AwakePending()
        {
            var components = new List<Component>();
            foreach (GameObject go in s_Objects)
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                    if (!c.m_Awoken || c.IsEnabled && !c.m_EnabledState)
                        components.Add(c);
            }
            StableSort(components);
            foreach (Component c in components)
                if (!c.m_Destroyed && c.m_GameObject.activeInHierarchy) ActivateComponent(c);
        }

        internal static void MoveToScene(GameObject go, SceneData scene)
        {
            if (go.m_Scene == null || scene == null) return;
            go.m_Scene = scene;
            foreach (Transform child in go.m_Transform.m_Children) MoveToScene(child.m_GameObject, scene);
        }

        internal static Transform SwapTransform(GameObject go, Type transformType)
        {
            Transform old = go.m_Transform;
            var t = (Transform)Cloner.Construct(transformType);
            t.m_GameObject = go;
            t.m_LocalPosition = old.m_LocalPosition;
            t.m_LocalRotation = old.m_LocalRotation;
            t.m_LocalScale = old.m_LocalScale;
            t.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                List<Transform> siblings = old.m_Parent.m_Children;
                siblings[siblings.IndexOf(old)] = t;
            }
            t.m_Children.AddRange(old.m_Children);
            foreach (Transform child in t.m_Children) child.m_Parent = t;
            go.m_Components[0] = t;
            go.m_Transform = t;
            old.m_Destroyed = true;
            t.m_Seq = ++s_NextSeq;
            t.m_Messages = MessageTable.For(transformType);
            if (s_SuspendAwake == 0 && go.activeInHierarchy) ActivateComponent(t);
            return t;
        }

        // Calls visit on each active GameObject (type GameObject) or each component of the type on one, in creation order,
        // until visit returns false.
        internal static void ForEachFindable(Type type, Func<Object, bool> visit)
        {
            bool gameObjects = type.IsAssignableFrom(typeof(GameObject));
            int count = s_Objects.Count;
            for (int i = 0; i < count && i < s_Objects.Count; i++)
            {
                GameObject go = s_Objects[i];
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (gameObjects)
                {
                    if (!visit(go)) return;
                    continue;
                }
                List<Component> components = go.m_Components;
                for (int j = 0; j < components.Count; j++)
                {
                    Component c = components[j];
                    if (!c.m_Destroyed && type.IsInstanceOfType(c) && !visit(c)) return;
                }
            }
        }

        internal static IEnumerable<GameObject> SceneObjects(SceneData scene)
        {
            foreach (GameObject go in s_Objects)
                if (go.m_Scene == scene && !go.m_Destroyed)
                    yield return go;
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t <= 0f) s_PendingDestroy.Add(obj);
            else s_TimedDestroy.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + t));
        }

        private static void ProcessDestroys()
        {
            for (int i = 0; i < s_TimedDestroy.Count; i++)
            {
                if (s_TimedDestroy[i].Value > Time.s_Time + 1e-6) continue;
                s_PendingDestroy.Add(s_TimedDestroy[i].Key);
                s_TimedDestroy.RemoveAt(i--);
            }
            for (int i = 0; i < s_PendingDestroy.Count; i++)
                if (!s_PendingDestroy[i].m_Destroyed) DestroyNow(s_PendingDestroy[i]);
            s_PendingDestroy.Clear();
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. Destroy the GameObject instead.", t);
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_Dying || go.m_Destroyed) return;
            MarkDying(go);
            SendDestroyMessages(go);
            Transform t = go.m_Transform;
            t.m_Parent?.m_Children.Remove(t);
            MarkDestroyed(go);
            s_NeedsCompact = true;
        }

        private static void MarkDying(GameObject go)
        {
            go.m_Dying = true;
            foreach (Transform child in go.m_Transform.m_Children) MarkDying(child.m_GameObject);
        }

        private static void SendDestroyMessages(GameObject go)
        {
            List<Component> components = go.m_Components;
            for (int i = 0; i < components.Count; i++)
            {
                Component c = components[i];
                if (c.m_Destroyed || c.m_Dying) continue;
                c.m_Dying = true;
                DeactivateComponent(c);
                if (c.m_Awoken) Call(c.m_Messages.OnDestroy, c);
            }
            List<Transform> children = go.m_Transform.m_Children;
            for (int i = 0; i < children.Count; i++) SendDestroyMessages(children[i].m_GameObject);
        }

        private static void MarkDestroyed(GameObject go)
        {
            StopCoroutines(go);
            go.m_Destroyed = true;
            foreach (Component c in go.m_Components) c.m_Destroyed = true;
            foreach (Transform child in go.m_Transform.m_Children) MarkDestroyed(child.m_GameObject);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_Dying || c.m_Destroyed) return;
            c.m_Dying = true;
            DeactivateComponent(c);
            if (c.m_Awoken) Call(c.m_Messages.OnDestroy, c);
            c.m_GameObject?.m_Components.Remove(c);
            if (c is MonoBehaviour mb) StopCoroutines(mb);
            c.m_Destroyed = true;
            s_NeedsCompact = true;
        }

        private static void Compact()
        {
            s_NeedsCompact = false;
            s_Objects.RemoveAll(s_GameObjectGone);
            s_Updatables.RemoveAll(s_ComponentGone);
            s_Coroutines.RemoveAll(s_CoroutineDone);
        }

        // ---- per-frame messages ----

        private static void AddUpdatable(Component c)
        {
            int lo = 0, hi = s_Updatables.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (CompareOrder(s_Updatables[mid], c) <= 0) lo = mid + 1;
                else hi = mid;
            }
            s_Updatables.Insert(lo, c);
        }

        private static int CompareOrder(Component a, Component b)
        {
            int byOrder = a.m_Messages.ExecutionOrder.CompareTo(b.m_Messages.ExecutionOrder);
            return byOrder != 0 ? byOrder : a.m_Seq.CompareTo(b.m_Seq);
        }

        private static void StableSort(List<Component> list) => list.Sort(s_ByOrder);

        private static void RunPendingStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                s_StartBatch.Clear();
                s_StartBatch.AddRange(s_PendingStart);
                s_PendingStart.Clear();
                StableSort(s_StartBatch);
                foreach (Component c in s_StartBatch)
                {
                    c.m_PendingStart = false;
                    if (c.m_Destroyed || !c.m_EnabledState || c.m_Started) continue;
                    c.m_Started = true;
                    Call(c.m_Messages.Start, c);
                }
            }
            s_StartBatch.Clear();
        }

        // kind: 0 Update, 1 LateUpdate, 2 FixedUpdate.
        private static void CallFrameMessage(int kind)
        {
            s_Snapshot.Clear();
            s_Snapshot.AddRange(s_Updatables);
            foreach (Component c in s_Snapshot)
            {
                if (c.m_Destroyed || !c.m_EnabledState || !c.m_Started) continue;
                MessageTable m = c.m_Messages;
                Call(kind == 0 ? m.Update : kind == 1 ? m.LateUpdate : m.FixedUpdate, c);
            }
            s_Snapshot.Clear();
        }

        internal static void Call(Action<Component> message, Component c)
        {
            if (message == null) return;
            try
            {
                message(c);
            }
            catch (Exception e)
            {
                Debug.LogException(e, c);
            }
        }

        internal static void SendApplicationQuit()
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                    if (c.m_Awoken && !c.m_Destroyed) Call(c.m_Messages.OnApplicationQuit, c);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            owner.m_RunningCoroutines++;
            s_Coroutines.Add(co);
            co.Step();
            return co;
        }

        // Stops all the owner's coroutines.
        private static void StopCoroutines(MonoBehaviour owner)
        {
            if (owner.m_RunningCoroutines == 0) return;
            foreach (Coroutine co in s_Coroutines)
                if (!co.m_Done && co.m_Owner == owner)
                    co.Finish();
        }

        private static void StopCoroutines(GameObject go)
        {
            foreach (Component c in go.m_Components)
                if (c is MonoBehaviour mb)
                    StopCoroutines(mb);
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            int count = s_Coroutines.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine co = s_Coroutines[i];
                if (!co.m_Done && co.ShouldResume(endOfFrame)) co.Step();
            }
        }
    }
}
