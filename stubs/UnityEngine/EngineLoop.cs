// Stand-in for the Unity engine, written for this project: the player loop that the host drives
// one frame at a time, the object registry, destruction and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static void Register(MonoBehaviour mb)
        {
            behaviours.Add(mb);
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            return gameObjects.ToArray();
        }

        /// <summary>
        /// Runs one frame of the given game seconds: Start, Update, due coroutines, the physics step and
        /// the end-of-frame destroys. What was created during the frame starts before the physics step,
        /// as Unity starts a behaviour before its first physics step.
        /// </summary>
        public static void RunFrame(float seconds)
        {
            Time.Advance(seconds);
            RunStarts();
            // This stub calls only Update each frame; Unity also calls FixedUpdate and LateUpdate,
            // and runs its physics step before Update, not after it as here.
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                    Call(mb, "Update", null);
            RunCoroutines();
            RunStarts();
            Physics2D.Step();
            RunDestroys();
            Input.EndFrame();
        }

        /// <summary>Destroys every object and sets the clock back, so a new scene can be built.</summary>
        public static void Reset()
        {
            foreach (GameObject go in gameObjects.ToArray())
                if (go.transform.parent == null && !go.destroyed)
                    DestroyNow(go);
            destroyQueue.Clear();
            Physics2D.Reset();
            Time.Reset();
            Input.EndFrame();
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.started && mb.awoken && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Call(mb, "Start", null);
                }
            }
        }

        static void RunCoroutines()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                foreach (Coroutine co in mb.coroutines.ToArray())
                {
                    if (co.finished)
                        continue;
                    if (co.waitingFor != null && !co.waitingFor.finished)
                        continue;
                    if (co.waitingForOperation != null && !co.waitingForOperation.isDone)
                        continue;
                    if (Time.frameCount < co.resumeFrame || Time.time < co.resumeTime)
                        continue;
                    Step(co);
                }
            }
        }

        internal static void Step(Coroutine co)
        {
            co.waitingFor = null;
            co.waitingForOperation = null;
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                co.finished = true;
                co.owner.coroutines.Remove(co);
                return;
            }
            object current = co.routine.Current;
            co.resumeFrame = Time.frameCount + 1;
            co.resumeTime = 0f;
            if (current is WaitForSeconds wait)
                co.resumeTime = Time.time + wait.seconds;
            else if (current is Coroutine other)
                co.waitingFor = other;
            else if (current is AsyncOperation op)
                co.waitingForOperation = op;
        }

        internal static void Call(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null)
                return;
            try
            {
                object result = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine)
                    mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            MethodInfo found;
            if (methods.TryGetValue((type, name), out found))
                return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1)
                        found = m;
            }
            methods[(type, name)] = found;
            return found;
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake", null);
            }
            if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed)
                Call(mb, "OnEnable", null);
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (isActive == wasActive)
                return;
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>())
            {
                if (isActive)
                    Wake(mb);
                else
                    Sleep(mb);
            }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (mb.awoken && mb.enabled)
                Call(mb, "OnDisable", null);
            mb.StopAllCoroutines();
        }

        internal static void QueueDestroy(Object obj, float when)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, when));
            if (when <= Time.time)
                obj.pendingDestroy = true;
        }

        static void RunDestroys()
        {
            foreach (var entry in destroyQueue.ToArray())
            {
                if (entry.Value <= Time.time)
                {
                    destroyQueue.Remove(entry);
                    if (entry.Key)
                        DestroyNow(entry.Key);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is Component c && !(obj is Transform))
            {
                if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy)
                    Sleep(mb);
                if (c is MonoBehaviour mb2 && mb2.awoken)
                    Call(mb2, "OnDestroy", null);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                behaviours.Remove(c as MonoBehaviour);
                return;
            }
            GameObject go = obj is Transform t ? t.gameObject : obj as GameObject;
            if (go == null)
            {
                obj.destroyed = true;
                return;
            }
            if (go.activeInHierarchy)
                foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>())
                    Sleep(mb);
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
                if (mb.awoken)
                    Call(mb, "OnDestroy", null);
            MarkDestroyed(go);
        }

        // Marks the object and its children destroyed before taking them apart, so none wakes on the way.
        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            gameObjects.Remove(go);
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    behaviours.Remove(mb);
                }
            }
            while (go.transform.childCount > 0)
            {
                Transform child = go.transform.GetChild(0);
                MarkDestroyed(child.gameObject);
                child.SetParent(null, false);
            }
            go.transform.SetParent(null, false);
        }

        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject source = original is GameObject g ? g : ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from)
                    CopyFields(from, pair.Value, map);
            if (parent != null)
                clone.transform.SetParent(parent, worldPositionStays);
            if (clone.activeInHierarchy)
                foreach (MonoBehaviour mb in clone.GetComponentsInChildren<MonoBehaviour>())
                    Wake(mb);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            clone.tag = source.tag;
            clone.layer = source.layer;
            if (!source.activeSelf)
                clone.SetActive(false);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component c in source.components)
                if (!(c is Transform))
                    map[c] = clone.AddComponentQuiet(c.GetType());
            for (int i = 0; i < source.transform.childCount; i++)
            {
                GameObject child = CloneTree(source.transform.GetChild(i).gameObject, map);
                child.transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        // Copies what Unity serializes: public or [SerializeField] instance fields, not [NonSerialized].
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly
                        || f.FieldType == typeof(Coroutine))
                        continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            // In this stub, values other than Objects and arrays, such as Lists or [Serializable]
            // class instances, are shared by reference with the original; Unity's Instantiate
            // gives the clone its own copies.
            return value;
        }
    }
}
