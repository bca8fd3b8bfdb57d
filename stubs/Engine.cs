// Stand-in for the game engine's core (UnityEngine): objects, the hierarchy, behaviours and their
// frame loop, time, input and logging. Not the engine: only what the game's scripts and the example call.
// Members marked "stand-in only" do the engine's own part (running frames, the player's hands on
// the keys, prefab assets); the engine has no such calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        // as in the engine, a destroyed object equals null
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        internal Object shallowCopy() => (Object)MemberwiseClone();

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj) Engine.destroyQueue.Add((obj, Time.time + t));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, position, rotation, null);

        /// <summary>
        /// Unity can clone any Object, and a cloned component returns the copied component; this
        /// cast accepts only GameObjects, and anything else throws InvalidCastException.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Engine.clone((GameObject)(Object)original, parent, map);
            copy.name += "(Clone)";
            foreach (Component c in map.Values.OfType<Component>().Where(c => !(c is Transform)))
            {
                Engine.remap(c, map);
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return (T)(Object)copy;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.Prepend<Object>(g)).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        /// <summary>
        /// Only the flag is set here, whereas Unity would also call OnEnable or OnDisable on the
        /// object's behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        /// <summary>
        /// Unity calls Awake and OnEnable on an added behaviour at once; nothing here calls Awake
        /// or OnEnable, and a behaviour's first call is Start in the next Frame.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        // an active object by name, or by a path's last segments ("Ammo/AmmoCount")
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            return Engine.objects.FirstOrDefault(g => g.activeInHierarchy && matches(g.transform, path, path.Length - 1));
        }

        static bool matches(Transform t, string[] path, int i) =>
            t != null && t.gameObject.name == path[i] && (i == 0 || matches(t.parent, path, i - 1));
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            // Unlike Unity, parent scale is ignored here: a child's position is the parent's
            // position plus its rotated, unscaled localPosition.
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
            }
        }

        // a relative path, inactive children included
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t?.children.FirstOrDefault(c => c.gameObject.name == part);
            }
            return t;
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.startRoutine(this, routine);

        public Coroutine StartCoroutine(string methodName) =>
            Engine.startRoutine(this, (IEnumerator)GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null), methodName);

        // as in the engine, this stops only the coroutines that were started by name
        public void StopCoroutine(string methodName) => Engine.stopRoutines(this, methodName);

        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string name;
        internal float due;
        internal int frame;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class ScriptableObject : Object
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenu : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly 0.02 s and FixedUpdate runs once per frame, whereas Unity's
        /// deltaTime varies and its fixed step may run zero or several times a frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
        public static float time => Engine.frameCount * 0.02f;
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only these keys exist here, and their numeric values differ from Unity's KeyCode, where
        /// Space is 32.
        /// </summary>
        Space, A, D, E, F, P, Q, R, S, U, W, Alpha1, Alpha2, Alpha3, LeftShift, Mouse0, Mouse1
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), once = new HashSet<KeyCode>();
        static float mouseX, mouseY;

        /// <summary>
        /// A fixed point here, whereas Unity returns the pointer's actual position.
        /// </summary>
        public static Vector3 mousePosition => new Vector3(960, 540, 0);

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>
        /// Unlike Unity, Mouse X and Mouse Y keep the last SetMouse values every frame instead of
        /// reporting per-frame movement, and Horizontal and Vertical jump straight to -1, 0 or 1
        /// with no smoothing.
        /// </summary>
        public static float GetAxis(string axisName) =>
            axisName == "Mouse X" ? mouseX : axisName == "Mouse Y" ? mouseY : GetAxisRaw(axisName);

        public static float GetAxisRaw(string axisName) => axisName switch
        {
            "Horizontal" => (GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.A) ? 1 : 0),
            "Vertical" => (GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.S) ? 1 : 0),
            _ => throw new ArgumentException("Input Axis " + axisName + " is not set up")
        };

        // stand-in only: the player's hands
        public static void Hold(KeyCode key)
        {
            if (held.Add(key)) down.Add(key);
        }

        public static void Release(KeyCode key) => held.Remove(key);

        // down in the next frame, up after it
        public static void Press(KeyCode key)
        {
            Hold(key);
            once.Add(key);
        }

        public static void SetMouse(float x, float y)
        {
            mouseX = x;
            mouseY = y;
        }

        internal static void endFrame()
        {
            down.Clear();
            held.ExceptWith(once);
            once.Clear();
        }

        internal static void reset()
        {
            held.Clear();
            down.Clear();
            once.Clear();
            SetMouse(0, 0);
        }
    }

    public enum CursorLockMode
    {
        None, Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        // lines are drawn only in the engine's editor view
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        /// <summary>
        /// NextDouble stays below 1, so the float result never reaches maxInclusive, which Unity's
        /// version can return.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => rng.Next(minInclusive, maxExclusive);
    }

    // stand-in only: the engine's own part, which runs the scene
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<(MonoBehaviour owner, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>();
        internal static int frameCount;

        public static void Reset()
        {
            objects.Clear();
            destroyQueue.Clear();
            invokes.Clear();
            routines.Clear();
            assets.Clear();
            frameCount = 0;
            Input.reset();
        }

        // takes a built object out of the scene: it is no longer updated, found or hit, and can be
        // instantiated by name (as from the engine's resources folder)
        public static GameObject MakeAsset(GameObject go)
        {
            foreach (GameObject g in hierarchy(go)) objects.Remove(g);
            assets[go.name] = go;
            return go;
        }

        internal static GameObject asset(string name) => assets[name];

        internal static IEnumerable<GameObject> hierarchy(GameObject go) =>
            new[] { go }.Concat(go.transform.children.SelectMany(c => hierarchy(c.gameObject)));

        internal static IEnumerable<T> active<T>() =>
            objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.Where(c => !c.destroyed).OfType<T>()).ToList();

        // one frame: Start, FixedUpdate, the physics step, Update, due invokes and coroutines, LateUpdate, due destroys
        public static void Frame()
        {
            List<MonoBehaviour> fresh;
            while ((fresh = active<MonoBehaviour>().Where(b => !b.started).ToList()).Count > 0)
            {
                foreach (MonoBehaviour b in fresh)
                {
                    b.started = true;
                    call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in active<MonoBehaviour>()) call(b, "FixedUpdate");
            foreach (Rigidbody body in active<Rigidbody>()) body.step();
            foreach (MonoBehaviour b in active<MonoBehaviour>()) call(b, "Update");
            foreach (var due in invokes.Where(i => i.due <= Time.time).ToList())
            {
                invokes.Remove(due);
                if (due.owner) call(due.owner, due.method);
            }
            foreach (Coroutine c in routines.ToList())
            {
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) routines.Remove(c);
                else if (c.frame < frameCount && c.due <= Time.time) step(c);
            }
            foreach (MonoBehaviour b in active<MonoBehaviour>()) call(b, "LateUpdate");
            foreach (var due in destroyQueue.Where(d => d.due <= Time.time).ToList())
            {
                destroyQueue.Remove(due);
                destroy(due.obj);
            }
            Input.endFrame();
            frameCount++;
        }

        static void call(MonoBehaviour b, string method)
        {
            if (!b || !b.gameObject.activeInHierarchy) return;
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            m?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal static Coroutine startRoutine(MonoBehaviour owner, IEnumerator routine, string name = null)
        {
            var c = new Coroutine { owner = owner, routine = routine, name = name };
            routines.Add(c);
            step(c);
            return c;
        }

        internal static void stopRoutines(MonoBehaviour owner, string name) => routines.RemoveAll(c => c.owner == owner && c.name == name);

        static void step(Coroutine c)
        {
            c.frame = frameCount;
            // Any yielded value other than WaitForSeconds waits one frame here; Unity would wait
            // for a yielded Coroutine to finish.
            if (!c.routine.MoveNext()) routines.Remove(c);
            else c.due = Time.time + (c.routine.Current is WaitForSeconds w ? w.seconds : 0f);
        }

        static void destroy(Object obj)
        {
            if (!obj) return;
            // No OnDestroy is called here, unlike Unity.
            if (obj is GameObject go)
            {
                go.transform.SetParent(null, false);
                foreach (GameObject g in hierarchy(go).ToList())
                {
                    objects.Remove(g);
                    g.destroyed = true;
                    g.components.ForEach(c => c.destroyed = true);
                }
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
        }

        internal static GameObject clone(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { layer = original.layer };
            copy.SetActive(original.activeSelf);
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                // A field-by-field copy: unlike Unity, which copies only serialized fields,
                // private state carries over here, and lists and other reference fields stay
                // shared with the original. Arrays are copied later, in remap.
                var cc = (Component)c.shallowCopy();
                cc.gameObject = copy;
                if (cc is MonoBehaviour b) b.started = false;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in original.transform.children) clone(child.gameObject, copy.transform, map);
            return copy;
        }

        // points a clone's references to objects inside the original hierarchy at the clone's own
        internal static void remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(c);
                    if (value is Array array)
                    {
                        var copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                        {
                            if (copy.GetValue(i) is Object o && map.TryGetValue(o, out Object mine)) copy.SetValue(mine, i);
                        }
                        f.SetValue(c, copy);
                    }
                    else if (value is Object o && map.TryGetValue(o, out Object mine))
                    {
                        f.SetValue(c, mine);
                    }
                }
            }
        }
    }
}
