// Stand-in for the engine's Resources: reads Assets/Resources under the working folder. "<path>.xml" or
// ".txt" gives a TextAsset; "<path>.prefab" is a layout in the project's plain XML form (a tree of
// GameObjects, each with its components and their field values) and gives a prefab for Instantiate;
// "<path>.asset" gives another object (the GUISkin) in the same form. A missing file gives null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace UnityEngine
{
    public static class Resources
    {
        private const string mRoot = "Assets/Resources/";
        private static readonly Dictionary<string, Object> mLoaded = new Dictionary<string, Object>();

        internal static void Clear() { mLoaded.Clear(); }

        public static Object Load(string _path)
        {
            if (mLoaded.TryGetValue(_path, out Object loaded)) { return loaded; }
            Object result = null;
            string file = mRoot + _path;
            if (File.Exists(file + ".prefab")) { result = LoadTree(file + ".prefab"); }
            else if (File.Exists(file + ".asset")) { result = LoadTree(file + ".asset"); }
            else if (File.Exists(file + ".xml")) { result = new TextAsset { text = File.ReadAllText(file + ".xml") }; }
            else if (File.Exists(file + ".txt")) { result = new TextAsset { text = File.ReadAllText(file + ".txt") }; }
            if (result != null)
            {
                result.name = Path.GetFileName(_path);
                mLoaded[_path] = result;
            }
            return result;
        }

        public static void UnloadAsset(Object _asset)
        {
            foreach (string key in mLoaded.Where(p => ReferenceEquals(p.Value, _asset)).Select(p => p.Key).ToArray()) { mLoaded.Remove(key); }
        }

        /// <summary>
        /// Frees nothing and gives an operation already at progress 1, where the engine unloads
        /// assets that are no longer referenced over the following frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { progress = 1f }; }

        private static Object LoadTree(string _file)
        {
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.Load(_file);
            XmlElement root = doc.DocumentElement;
            List<Action> references = new List<Action>();
            Engine.mBuildingAsset = true;
            try
            {
                if (root.Name == "GameObject")
                {
                    GameObject go = BuildObject(root, null, references);
                    foreach (Action resolve in references) { resolve(); }
                    return go;
                }
                Object asset = (Object)Activator.CreateInstance(FindType(root.Name));
                SetMembers(asset, root, null, references);
                foreach (XmlElement child in root.ChildNodes.OfType<XmlElement>())
                {
                    object item = Activator.CreateInstance(FindType(child.Name));
                    SetMembers(item, child, null, references);
                    FieldInfo list = asset.GetType().GetFields().First(f => f.FieldType == typeof(List<>).MakeGenericType(item.GetType()));
                    ((System.Collections.IList)list.GetValue(asset)).Add(item);
                }
                return asset;
            }
            finally
            {
                Engine.mBuildingAsset = false;
            }
        }

        private static GameObject BuildObject(XmlElement _element, GameObject _root, List<Action> _references)
        {
            GameObject go = new GameObject(_element.GetAttribute("name"));
            _root = _root ?? go;
            foreach (XmlAttribute attr in _element.Attributes)
            {
                switch (attr.Name)
                {
                    case "name": break;
                    case "active": go.mActiveSelf = bool.Parse(attr.Value); break;
                    case "tag": go.tag = attr.Value; break;
                    case "layer": go.layer = LayerMask.NameToLayer(attr.Value); break;
                    default: SetMember(go.transform, attr.Name, attr.Value, _root, _references); break;
                }
            }
            foreach (XmlElement child in _element.ChildNodes.OfType<XmlElement>())
            {
                if (child.Name == "GameObject")
                {
                    BuildObject(child, _root, _references).transform.parent = go.transform;
                    continue;
                }
                Component c = go.AddComponentInternal(FindType(child.Name), false);
                SetMembers(c, child, _root, _references);
                if (c is Animation anim)
                {
                    foreach (XmlElement clip in child.ChildNodes.OfType<XmlElement>())
                    {
                        AnimationClip ac = new AnimationClip { length = float.Parse(clip.GetAttribute("length"), CultureInfo.InvariantCulture) };
                        if (clip.HasAttribute("wrapMode")) { ac.wrapMode = (WrapMode)Enum.Parse(typeof(WrapMode), clip.GetAttribute("wrapMode")); }
                        anim.AddClip(ac, clip.GetAttribute("name"));
                    }
                }
            }
            return go;
        }

        private static void SetMembers(object _target, XmlElement _element, GameObject _root, List<Action> _references)
        {
            foreach (XmlAttribute attr in _element.Attributes) { SetMember(_target, attr.Name, attr.Value, _root, _references); }
        }

        private static void SetMember(object _target, string _name, string _value, GameObject _root, List<Action> _references)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo field = null;
            for (Type t = _target.GetType(); t != null && field == null; t = t.BaseType) { field = t.GetField(_name, flags | BindingFlags.DeclaredOnly); }
            PropertyInfo prop = field == null ? _target.GetType().GetProperty(_name, flags) : null;
            if (_target is GUIStyle style && _name == "textColor")
            {
                style.normal.textColor = (Color)Parse(typeof(Color), _value);
                return;
            }
            if (field == null && (prop == null || !prop.CanWrite)) { throw new FormatException("No member " + _name + " on " + _target.GetType().Name); }
            Type type = field != null ? field.FieldType : prop.PropertyType;
            Action<object> set = v => { if (field != null) { field.SetValue(_target, v); } else { prop.SetValue(_target, v); } };
            if (_value.StartsWith("#"))
            {
                // A reference to an object of the same layout, by its path from the root.
                _references.Add(() =>
                {
                    string path = _value.Substring(1);
                    Transform t = path.Length == 0 ? _root.transform : _root.transform.Find(path);
                    if (t == null) { throw new FormatException("No object " + _value + " in " + _root.name); }
                    set(type == typeof(GameObject) ? t.gameObject : type == typeof(Transform) ? t : (object)t.gameObject.GetComponent(type));
                });
                return;
            }
            set(Parse(type, _value));
        }

        private static object Parse(Type _type, string _value)
        {
            float[] n = _type == typeof(string) ? null : _value.Split(',').Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f).ToArray();
            if (_type == typeof(string)) { return _value; }
            if (_type == typeof(int)) { return int.Parse(_value, CultureInfo.InvariantCulture); }
            if (_type == typeof(float)) { return n[0]; }
            if (_type == typeof(bool)) { return bool.Parse(_value); }
            if (_type.IsEnum) { return Enum.Parse(_type, _value); }
            if (_type == typeof(Vector3)) { return new Vector3(n[0], n[1], n[2]); }
            if (_type == typeof(Vector2)) { return new Vector2(n[0], n[1]); }
            if (_type == typeof(Rect)) { return new Rect(n[0], n[1], n[2], n[3]); }
            if (_type == typeof(Color)) { return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f); }
            throw new FormatException("Can't read " + _type.Name + " from '" + _value + "'");
        }

        private static Type FindType(string _name)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(_name) ?? asm.GetType("UnityEngine." + _name);
                if (t != null) { return t; }
            }
            throw new FormatException("Unknown type " + _name);
        }
    }
}
