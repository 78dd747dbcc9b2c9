// Stand-in for the engine's player loop: it keeps the scene, runs the frame (Start, Update, LateUpdate,
// animation and audio time, OnGUI per GUI event), loads scenes empty, delivers the natives' messages
// and lists what was drawn. The player program and the tests drive it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public struct DrawRecord
    {
        public string owner;
        public string kind;
        public Rect rect;
        public string text;

        public override string ToString()
        {
            return string.Format("{0} {1} [{2:0},{3:0} {4:0}x{5:0}]{6}", owner, kind, rect.x, rect.y, rect.width, rect.height,
                                 string.IsNullOrEmpty(text) ? "" : " \"" + text + "\"");
        }
    }

    public static class Engine
    {
        internal static readonly List<GameObject> mObjects = new List<GameObject>();
        private static readonly List<Component> mComponents = new List<Component>();
        private static readonly List<Object> mToDestroy = new List<Object>();
        private static readonly List<Event> mEvents = new List<Event>();
        private static readonly List<Touch> mTouches = new List<Touch>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> mMethods = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly ConcurrentQueue<string[]> mNativeMessages = new ConcurrentQueue<string[]>();
        private static readonly HashSet<string> mErrors = new HashSet<string>();
        internal static bool mBuildingAsset;
        internal static MonoBehaviour mGuiOwner;
        internal static string mLevelToLoad;
        internal static AsyncOperation mLoadOperation;

        public static List<DrawRecord> Drawn { get; private set; } = new List<DrawRecord>();
        internal static List<DrawRecord> mDrawing = new List<DrawRecord>();

        /// <summary>Called with the scene name after a scene load has emptied the scene, before OnLevelWasLoaded.</summary>
        public static Action<string> SceneLoaded;

        public static bool QuitRequested { get; internal set; }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void NativeSendMessage(IntPtr _object, IntPtr _method, IntPtr _message);

        [DllImport("__Internal")]
        private static extern void UnityRegisterSendMessage(NativeSendMessage _callback);

        private static readonly NativeSendMessage mNativeCallback = OnNativeMessage;

        /// <summary>Empties the world and sets the screen, as a fresh start of the player.</summary>
        public static void Reset(int _width, int _height)
        {
            foreach (GameObject go in mObjects.ToArray()) { go.mDestroyed = true; }
            foreach (Component c in mComponents) { c.mDestroyed = true; }
            mObjects.Clear();
            mComponents.Clear();
            mToDestroy.Clear();
            mEvents.Clear();
            mTouches.Clear();
            mErrors.Clear();
            Drawn = new List<DrawRecord>();
            mLevelToLoad = null;
            SceneLoaded = null;
            QuitRequested = false;
            Screen.width = _width;
            Screen.height = _height;
            Time.Reset();
            Input.mousePosition = Vector3.zero;
            Input.touches = new Touch[0];
            Application.loadedLevelName = string.Empty;
            Resources.Clear();
            PlayerPrefs.Reload();
            Social.Clear();
            NotificationServices.CancelAllLocalNotifications();
            UnityRegisterSendMessage(mNativeCallback);
        }

        /// <summary>Runs one frame of _deltaTime real seconds.</summary>
        public static void Frame(float _deltaTime)
        {
            while (mNativeMessages.TryDequeue(out string[] msg))
            {
                GameObject target = GameObject.Find(msg[0]);
                if (target == null) { Debug.LogError("SendMessage: no object " + msg[0]); continue; }
                target.SendMessage(msg[1], msg[2]);
            }

            Time.Advance(_deltaTime);
            Input.touches = mTouches.ToArray();
            mTouches.Clear();

            // The scene asked for in an earlier frame comes in at the end of this one.
            bool loadScene = mLevelToLoad != null;

            for (int count = -1; count != mComponents.Count;)
            {
                count = mComponents.Count;
                foreach (MonoBehaviour mb in Live().ToArray())
                {
                    if (!mb.mStarted && IsLive(mb)) { mb.mStarted = true; Call(mb, "Start", null, false); }
                }
            }
            Each("Update");
            foreach (Component c in mComponents.ToArray())
            {
                if (c is Animation anim && !c.mDestroyed) { anim.Tick(Time.deltaTime); }
                else if (c is AudioSource src && !c.mDestroyed) { src.Tick(Time.deltaTime); }
            }
            Each("LateUpdate");

            List<Event> events = new List<Event>(mEvents) { new Event(EventType.Layout), new Event(EventType.Repaint) };
            mEvents.Clear();
            foreach (Event e in events)
            {
                Event.current = e;
                mDrawing = new List<DrawRecord>();
                foreach (MonoBehaviour mb in Live().ToArray())
                {
                    if (!IsLive(mb) || !mb.mStarted) { continue; }
                    mGuiOwner = mb;
                    GUILayout.Begin();
                    Call(mb, "OnGUI", null, false);
                }
                mGuiOwner = null;
                if (e.type == EventType.Repaint) { Drawn = mDrawing; }
            }
            Event.current = null;
            if (loadScene) { LoadScene(); }
            // Objects queued by DestroyLater are removed only here, after OnGUI, so they still get
            // this frame's OnGUI calls. Unity removes them before rendering, which comes ahead of
            // OnGUI.
            FlushDestroyed();
        }

        /// <summary>The mouse as the player injects it: screen pixels, y up from the bottom, as Input.mousePosition.</summary>
        public static void Mouse(EventType _type, Vector2 _position)
        {
            Input.mousePosition = _position;
            mEvents.Add(new Event(_type) { mousePosition = new Vector2(_position.x, Screen.height - _position.y) });
            TouchPhase phase = _type == EventType.MouseDown ? TouchPhase.Began : _type == EventType.MouseUp ? TouchPhase.Ended : TouchPhase.Moved;
            // Each mouse event also becomes a touch of finger 0 in the next frame's Input.touches;
            // Unity does not report the mouse as touches.
            mTouches.Add(new Touch { fingerId = 0, position = _position, phase = phase });
        }

        public static void ApplicationPause(bool _pause) { Each("OnApplicationPause", _pause); }

        private static void OnNativeMessage(IntPtr _object, IntPtr _method, IntPtr _message)
        {
            mNativeMessages.Enqueue(new[] { Marshal.PtrToStringUTF8(_object), Marshal.PtrToStringUTF8(_method), Marshal.PtrToStringUTF8(_message) ?? string.Empty });
        }

        internal static IEnumerable<GameObject> SceneObjects() { return mObjects.Where(g => !g.mDestroyed); }

        private static IEnumerable<MonoBehaviour> Live() { return mComponents.OfType<MonoBehaviour>(); }

        private static bool IsLive(MonoBehaviour _mb)
        {
            return !_mb.mDestroyed && _mb.enabled && _mb.gameObject.activeInHierarchy;
        }

        private static void Each(string _method, object _arg = null)
        {
            foreach (MonoBehaviour mb in Live().ToArray())
            {
                if (IsLive(mb) && (mb.mStarted || _arg != null)) { Call(mb, _method, _arg, _arg != null); }
            }
        }

        internal static void Register(Component _c) { mComponents.Add(_c); }

        internal static void Awake(Component _c)
        {
            if (_c is MonoBehaviour mb && !mb.mAwoken)
            {
                mb.mAwoken = true;
                Call(mb, "Awake", null, false);
            }
        }

        internal static void AwakeTree(GameObject _go)
        {
            foreach (Component c in _go.GetComponentsInChildren<Component>()) { Awake(c); }
        }

        /// <summary>Finds a message by name at any visibility, the most derived first, and prints what it throws.</summary>
        internal static bool Send(MonoBehaviour _mb, string _method, object _arg)
        {
            if (_mb.mDestroyed) { return false; }
            return Call(_mb, _method, _arg, _arg != null);
        }

        private static bool Call(MonoBehaviour _mb, string _method, object _arg, bool _hasArg)
        {
            // When no method has the expected parameter count, the other count is tried. A message
            // with an argument reaches a parameterless method, as in Unity. A message without one
            // reaches a one-parameter method with null, where Unity reports an error instead.
            MethodInfo method = FindMethod(_mb.GetType(), _method, _hasArg ? 1 : 0) ?? FindMethod(_mb.GetType(), _method, _hasArg ? 0 : 1);
            if (method == null) { return false; }
            object[] args = method.GetParameters().Length == 0 ? null : new[] { _arg };
            try
            {
                method.Invoke(_mb, args);
            }
            catch (TargetInvocationException ex)
            {
                // Printed once, as the engine's console collapses a repeated error.
                if (mErrors.Add(_mb.GetType().Name + _method + ex.InnerException.Message)) { Debug.LogError(ex.InnerException.ToString()); }
            }
            return true;
        }

        private static MethodInfo FindMethod(Type _type, string _name, int _args)
        {
            var key = (_type, _name, _args);
            if (!mMethods.TryGetValue(key, out MethodInfo found))
            {
                for (Type t = _type; t != null && found == null; t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                             .FirstOrDefault(m => m.Name == _name && m.GetParameters().Length == _args);
                }
                mMethods[key] = found;
            }
            return found;
        }

        internal static void DestroyLater(Object _obj)
        {
            if (!ReferenceEquals(_obj, null) && !mToDestroy.Contains(_obj)) { mToDestroy.Add(_obj); }
        }

        private static void FlushDestroyed()
        {
            while (mToDestroy.Count > 0)
            {
                Object obj = mToDestroy[0];
                mToDestroy.RemoveAt(0);
                if (obj is GameObject go) { DestroyTree(go); }
                else if (obj is Component c) { DestroyComponent(c); }
                else { obj.mDestroyed = true; }
            }
        }

        private static void DestroyTree(GameObject _go)
        {
            if (_go.mDestroyed) { return; }
            foreach (Transform child in _go.transform.mChildren.ToArray()) { DestroyTree(child.gameObject); }
            foreach (Component c in _go.mComponents.ToArray()) { DestroyComponent(c); }
            _go.mDestroyed = true;
            _go.transform.parent = null;
            mObjects.Remove(_go);
        }

        private static void DestroyComponent(Component _c)
        {
            if (_c.mDestroyed) { return; }
            if (_c is MonoBehaviour mb && mb.mAwoken)
            {
                if (IsLive(mb)) { Call(mb, "OnDisable", null, false); }
                Call(mb, "OnDestroy", null, false);
            }
            _c.mDestroyed = true;
            _c.gameObject.mComponents.Remove(_c);
            mComponents.Remove(_c);
        }

        private static void LoadScene()
        {
            string level = mLevelToLoad;
            mLevelToLoad = null;
            // Only root objects kept on load survive, together with their children. The loaded
            // scene brings no objects of its own, unlike Unity, which builds the scene's contents.
            foreach (GameObject go in mObjects.Where(g => g.transform.parent == null && !g.mKeepOnLoad).ToArray()) { DestroyTree(go); }
            Application.loadedLevelName = level;
            mLoadOperation.progress = 1f;
            SceneLoaded?.Invoke(level);
            // OnLevelWasLoaded always gets 0 here, where Unity passes the index of the loaded
            // scene.
            Each("OnLevelWasLoaded", 0);
        }

        /// <summary>Serialized fields start as the engine's serializer leaves them: lists, arrays, strings and
        /// serializable classes are never null.</summary>
        internal static void InitSerializedFields(object _target)
        {
            foreach (FieldInfo f in SerializedFields(_target.GetType()))
            {
                if (f.GetValue(_target) != null) { continue; }
                Type t = f.FieldType;
                if (t == typeof(string)) { f.SetValue(_target, string.Empty); }
                else if (t.IsArray) { f.SetValue(_target, Array.CreateInstance(t.GetElementType(), 0)); }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) { f.SetValue(_target, Activator.CreateInstance(t)); }
                else if (IsSerializableClass(t)) { object v = Activator.CreateInstance(t, true); InitSerializedFields(v); f.SetValue(_target, v); }
            }
        }

        private static bool IsSerializableClass(Type _t)
        {
            return _t.IsClass && !typeof(Object).IsAssignableFrom(_t) && !typeof(Delegate).IsAssignableFrom(_t)
                   && _t.IsSerializable && _t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type _type)
        {
            for (Type t = _type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) { continue; }
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField))) { yield return f; }
                }
            }
        }

        /// <summary>Instantiate: copies a GameObject tree with its components and their serialized fields;
        /// references inside the tree point at the copies. Awake runs once every field is set.</summary>
        internal static Object Clone(Object _original)
        {
            GameObject source = _original as GameObject ?? (_original as Component)?.gameObject;
            // Only GameObjects and Components can be copied here; Unity's Instantiate also copies
            // other objects, such as assets.
            if (source == null) { throw new ArgumentException("Instantiate needs a GameObject or a Component"); }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, null, map);
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    foreach (FieldInfo f in SerializedFields(from.GetType())) { f.SetValue(pair.Value, CopyValue(f.GetValue(from), map)); }
                }
            }
            copy.name = source.name + "(Clone)";
            if (copy.activeInHierarchy) { AwakeTree(copy); }
            return map[_original];
        }

        private static GameObject CloneTree(GameObject _source, Transform _parent, Dictionary<Object, Object> _map)
        {
            bool asset = mBuildingAsset;
            mBuildingAsset = false;
            GameObject copy = new GameObject(_source.name) { tag = _source.tag, layer = _source.layer };
            mBuildingAsset = asset;
            copy.mActiveSelf = _source.mActiveSelf;
            copy.transform.parent = _parent;
            copy.transform.localPosition = _source.transform.localPosition;
            copy.transform.localRotation = _source.transform.localRotation;
            copy.transform.localScale = _source.transform.localScale;
            _map[_source] = copy;
            _map[_source.transform] = copy.transform;
            foreach (Component c in _source.mComponents.Where(c => !(c is Transform) && !c.mDestroyed))
            {
                _map[c] = copy.AddComponentInternal(c.GetType(), false);
            }
            foreach (Transform child in _source.transform.mChildren) { CloneTree(child.gameObject, copy.transform, _map); }
            return copy;
        }

        private static object CopyValue(object _value, Dictionary<Object, Object> _map)
        {
            switch (_value)
            {
                case null: return null;
                case Object o: return _map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; ++i) { arr.SetValue(CopyValue(a.GetValue(i), _map), i); }
                    return arr;
                case System.Collections.IList l when _value.GetType().IsGenericType:
                    System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(_value.GetType());
                    foreach (object item in l) { list.Add(CopyValue(item, _map)); }
                    return list;
            }
            if (IsSerializableClass(_value.GetType()))
            {
                object copy = Activator.CreateInstance(_value.GetType(), true);
                foreach (FieldInfo f in SerializedFields(_value.GetType())) { f.SetValue(copy, CopyValue(f.GetValue(_value), _map)); }
                return copy;
            }
            return _value;
        }
    }
}
