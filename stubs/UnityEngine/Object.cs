// Stand-in for the game engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform). Plain: it keeps the scene as a list of objects and leaves all drawing out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the scene as GameObjects registered with Engine, each owning a Transform and a list of
    /// components. Destroyed objects compare equal to null, component lookups skip destroyed
    /// components, and Find and FindObjectsOfType also skip inactive objects.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    [AttributeUsage(AttributeTargets.Class)]
    public class AddComponentMenu : Attribute { public AddComponentMenu(string _menu) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public RequireComponent(Type _type) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        internal bool mDestroyed;

        public string name { get; set; }

        public static bool operator ==(Object _a, Object _b)
        {
            bool aNull = IsNull(_a), bNull = IsNull(_b);
            if (aNull || bNull) { return aNull && bNull; }
            return ReferenceEquals(_a, _b);
        }

        public static bool operator !=(Object _a, Object _b) { return !(_a == _b); }

        public override bool Equals(object _o) { return _o is Object o ? this == o : (_o == null && mDestroyed); }

        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        private static bool IsNull(Object _o) { return ReferenceEquals(_o, null) || _o.mDestroyed; }

        public static void Destroy(Object _obj) { Engine.DestroyLater(_obj); }

        public static void DontDestroyOnLoad(Object _obj)
        {
            GameObject go = _obj as GameObject ?? (_obj as Component)?.gameObject;
            if (go != null) { go.transform.root.gameObject.mKeepOnLoad = true; }
        }

        public static Object Instantiate(Object _original) { return Engine.Clone(_original); }

        public static Object Instantiate(Object _original, Vector3 _position, Quaternion _rotation)
        {
            Object copy = Engine.Clone(_original);
            Transform t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t != null) { t.position = _position; t.rotation = _rotation; }
            return copy;
        }

        public static Object FindObjectOfType(Type _type) { return FindObjectsOfType(_type).FirstOrDefault(); }

        public static Object[] FindObjectsOfType(Type _type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) { continue; }
                if (_type.IsInstanceOfType(go)) { found.Add(go); }
                foreach (Component c in go.mComponents)
                {
                    if (_type.IsInstanceOfType(c) && !c.mDestroyed) { found.Add(c); }
                }
            }
            // An array of the asked element type, so that "as EpisodeDoor[]" works.
            Array result = Array.CreateInstance(_type, found.Count);
            for (int i = 0; i < found.Count; ++i) { result.SetValue(found[i], i); }
            return (Object[])result;
        }

        public static Object[] FindSceneObjectsOfType(Type _type) { return FindObjectsOfType(_type); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal bool mActiveSelf = true;
        internal bool mKeepOnLoad;
        internal readonly bool mIsAsset;

        public string tag = "Untagged";
        public int layer;

        public Transform transform { get; private set; }

        public GameObject(string _name)
        {
            name = _name;
            mIsAsset = Engine.mBuildingAsset;
            transform = (Transform)AddComponentInternal(typeof(Transform), false);
            if (!mIsAsset) { Engine.mObjects.Add(this); }
        }

        public bool activeSelf { get { return mActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return mActiveSelf && !mDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public bool active
        {
            get { return mActiveSelf; }
            set { SetActive(value); }
        }

        public void SetActive(bool _value)
        {
            mActiveSelf = _value;
            if (activeInHierarchy) { Engine.AwakeTree(this); }
        }

        public void SetActiveRecursively(bool _value)
        {
            mActiveSelf = _value;
            foreach (Transform child in transform.mChildren.ToArray()) { child.gameObject.SetActiveRecursively(_value); }
            if (_value && activeInHierarchy) { Engine.AwakeTree(this); }
        }

        public Animation animation { get { return GetComponent<Animation>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type _type) { return AddComponentInternal(_type, true); }

        internal Component AddComponentInternal(Type _type, bool _awake)
        {
            Component c = (Component)Activator.CreateInstance(_type, true);
            c.gameObject = this;
            Engine.InitSerializedFields(c);
            mComponents.Add(c);
            if (!mIsAsset) { Engine.Register(c); }
            if (_awake && !mIsAsset && activeInHierarchy) { Engine.Awake(c); }
            return c;
        }

        public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }

        public Component GetComponent(Type _type) { return mComponents.FirstOrDefault(c => !c.mDestroyed && _type.IsInstanceOfType(c)); }

        public T[] GetComponents<T>() where T : class { return mComponents.Where(c => !c.mDestroyed).OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>() where T : class { return GetComponentsInChildren<T>().FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>() where T : class
        {
            List<T> found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject _go, List<T> _found) where T : class
        {
            if (!_go.activeInHierarchy) { return; }
            _found.AddRange(_go.GetComponents<T>());
            foreach (Transform child in _go.transform.mChildren) { Collect(child.gameObject, _found); }
        }

        public void SendMessage(string _method, object _value) { SendMessage(_method, _value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string _method, object _value, SendMessageOptions _options)
        {
            if (!activeInHierarchy) { return; }
            bool received = false;
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
            {
                received |= Engine.Send(mb, _method, _value);
            }
            if (!received && _options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + _method + " has no receiver on " + name);
            }
        }

        public void BroadcastMessage(string _method, object _value, SendMessageOptions _options)
        {
            bool received = false;
            foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>())
            {
                received |= Engine.Send(mb, _method, _value);
            }
            if (!received && _options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + _method + " has no receiver on " + name);
            }
        }

        public static GameObject Find(string _name)
        {
            if (_name.Contains("/"))
            {
                string[] parts = _name.TrimStart('/').Split(new[] { '/' }, 2);
                GameObject root = Engine.SceneObjects().FirstOrDefault(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy);
                Transform t = root == null ? null : root.transform.Find(parts[1]);
                return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
            }
            return Engine.SceneObjects().FirstOrDefault(g => g.name == _name && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        private GameObject mGameObject;

        public GameObject gameObject
        {
            get { return mGameObject; }
            internal set { mGameObject = value; }
        }

        public Transform transform { get { return mGameObject.transform; } }

        /// <summary>
        /// This hides Object.name instead of overriding it, so through an Object-typed reference a
        /// component shows its own separate name property. In Unity, a component's name is always
        /// its game object's name.
        /// </summary>
        public new string name
        {
            get { return mGameObject.name; }
            set { mGameObject.name = value; }
        }

        public string tag
        {
            get { return mGameObject.tag; }
            set { mGameObject.tag = value; }
        }

        public Animation animation { get { return mGameObject.animation; } }
        public Collider collider { get { return mGameObject.collider; } }
        public Rigidbody rigidbody { get { return mGameObject.rigidbody; } }

        public T GetComponent<T>() where T : class { return mGameObject.GetComponent<T>(); }
        public Component GetComponent(Type _type) { return mGameObject.GetComponent(_type); }
        public T[] GetComponents<T>() where T : class { return mGameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() where T : class { return mGameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() where T : class { return mGameObject.GetComponentsInChildren<T>(); }

        public void SendMessage(string _method, object _value) { mGameObject.SendMessage(_method, _value); }
        public void BroadcastMessage(string _method, object _value, SendMessageOptions _options) { mGameObject.BroadcastMessage(_method, _value, _options); }
        public void BroadcastMessage(string _method, SendMessageOptions _options) { mGameObject.BroadcastMessage(_method, null, _options); }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool mBehaviourEnabled = true;

        /// <summary>
        /// Setting this only stores the flag. On an active object Unity also calls OnEnable or
        /// OnDisable, and this setter does not.
        /// </summary>
        public bool enabled
        {
            get { return mBehaviourEnabled; }
            set { mBehaviourEnabled = value; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool mAwoken;
        [NonSerialized] internal bool mStarted;
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> mChildren = new List<Transform>();
        private Transform mParent;

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get { return mParent; }
            // This only relinks the child lists and leaves localPosition, localRotation and
            // localScale as they were, so the world pose moves with the new parent. Unity's parent
            // setter instead keeps the world position, rotation and scale.
            set
            {
                if (mParent != null) { mParent.mChildren.Remove(this); }
                mParent = value;
                if (mParent != null) { mParent.mChildren.Add(this); }
            }
        }

        public Transform root { get { return mParent == null ? this : mParent.root; } }
        public IEnumerator GetEnumerator() { return mChildren.ToList().GetEnumerator(); }

        public Transform Find(string _path)
        {
            Transform cur = this;
            foreach (string part in _path.Split('/'))
            {
                cur = cur.mChildren.FirstOrDefault(c => !c.gameObject.mDestroyed && c.name == part);
                if (cur == null) { return null; }
            }
            return cur;
        }

        public Quaternion rotation
        {
            get { return mParent == null ? localRotation : mParent.rotation * localRotation; }
            set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return mParent == null ? localScale : Vector3.Scale(mParent.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return mParent == null ? localPosition : mParent.TransformPoint(localPosition); }
            set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 _point) { return position + rotation * Vector3.Scale(lossyScale, _point); }

        public Vector3 InverseTransformPoint(Vector3 _point)
        {
            Vector3 s = lossyScale;
            Vector3 p = Quaternion.Inverse(rotation) * (_point - position);
            return new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
        }
    }
}
