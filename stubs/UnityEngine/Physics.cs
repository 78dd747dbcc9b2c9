// Stand-in for the engine's cameras, colliders, rays and rigid bodies. No physics simulation: rays are
// cast against collider bounds, and rigid bodies keep what is set on them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class PhysicMaterial : Object
    {
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 _origin, Vector3 _direction) { origin = _origin; direction = _direction.normalized; }

        public Vector3 GetPoint(float _distance) { return origin + direction * _distance; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 _center, Vector3 _size) { center = _center; size = _size; }

        public Vector3 extents { get { return size * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }

        /// <summary>Slab test; the distance along the ray to the first point inside, or false.</summary>
        public bool IntersectRay(Ray _ray, out float _distance)
        {
            float tMin = 0f, tMax = float.MaxValue;
            float[] o = { _ray.origin.x, _ray.origin.y, _ray.origin.z };
            float[] d = { _ray.direction.x, _ray.direction.y, _ray.direction.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            _distance = 0f;
            for (int i = 0; i < 3; ++i)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) { return false; }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) { return false; }
            }
            _distance = tMin;
            return true;
        }
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 _normal, Vector3 _point) { normal = _normal.normalized; distance = -Vector3.Dot(normal, _point); }

        public Plane(Vector3 _a, Vector3 _b, Vector3 _c) : this(Vector3.Cross(_b - _a, _c - _a), _a) { }

        public float GetDistanceToPoint(Vector3 _p) { return Vector3.Dot(normal, _p) + distance; }
    }

    public static class GeometryUtility
    {
        /// <summary>The six planes of the camera's view, normals pointing inside.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera _camera)
        {
            Transform t = _camera.transform;
            Vector3 pos = t.position, fwd = t.forward, right = t.right, up = t.up;
            float tan = Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 fc = pos + fwd * _camera.farClipPlane;
            float fh = tan * _camera.farClipPlane, fw = fh * _camera.aspect;
            Vector3 ftl = fc + up * fh - right * fw, ftr = fc + up * fh + right * fw;
            Vector3 fbl = fc - up * fh - right * fw, fbr = fc - up * fh + right * fw;
            return new[]
            {
                new Plane(pos, ftl, fbl),
                new Plane(pos, fbr, ftr),
                new Plane(pos, fbl, fbr),
                new Plane(pos, ftr, ftl),
                new Plane(fwd, pos + fwd * _camera.nearClipPlane),
                new Plane(-fwd, fc),
            };
        }

        public static bool TestPlanesAABB(Plane[] _planes, Bounds _bounds)
        {
            foreach (Plane p in _planes)
            {
                Vector3 far = new Vector3(p.normal.x >= 0 ? _bounds.max.x : _bounds.min.x,
                                          p.normal.y >= 0 ? _bounds.max.y : _bounds.min.y,
                                          p.normal.z >= 0 ? _bounds.max.z : _bounds.min.z);
                if (p.GetDistanceToPoint(far) < 0f) { return false; }
            }
            return true;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
        public PhysicMaterial material;

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public bool Raycast(Ray _ray, out RaycastHit _hit, float _maxDistance)
        {
            _hit = new RaycastHit();
            if (!bounds.IntersectRay(_ray, out float distance) || distance > _maxDistance) { return false; }
            _hit = new RaycastHit { point = _ray.GetPoint(distance), distance = distance, collider = this };
            return true;
        }
    }

    /// <summary>What OnCollisionEnter is given; with no physics simulation, only a test sends it.</summary>
    public class Collision
    {
        public Collider collider;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                // The box is scaled but never rotated here, so a rotated collider keeps its
                // unrotated size, while the engine's bounds grow to enclose the turned box.
                return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)));
            }
        }
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray _ray) { return RaycastAll(_ray, float.MaxValue); }

        public static RaycastHit[] RaycastAll(Ray _ray, float _distance)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)).Cast<Collider>())
            {
                // No layer mask is applied, so colliders on the Ignore Raycast layer are hit too.
                // A collider that holds the ray's origin is hit at distance 0. The engine's
                // default mask skips that layer, and the engine reports no collider that the ray
                // starts inside.
                if (c.enabled && c.Raycast(_ray, out RaycastHit hit, _distance)) { hits.Add(hit); }
            }
            return hits.ToArray();
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool isKinematic;

        /// <summary>Only the change of velocity that an impulse makes; nothing moves the body.</summary>
        public void AddForce(Vector3 _force, ForceMode _mode)
        {
            // A kinematic body still gains velocity here, and the other three modes do nothing.
            // The engine changes velocity in every mode and does not let forces move a kinematic
            // body.
            if (_mode == ForceMode.Impulse) { velocity += _force / mass; }
        }
    }

    public static class LayerMask
    {
        private static readonly List<string> mNames = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

        /// <summary>The project's own layer names take the next free number on first use.</summary>
        public static int NameToLayer(string _name)
        {
            int index = mNames.IndexOf(_name);
            if (index < 0 && !string.IsNullOrEmpty(_name))
            {
                mNames.Add(_name);
                // Unknown names are added after the eight built-in slots, so the first gets 8 and
                // the next 9, with no limit of 32. The engine gives -1 for a name that is not set
                // up in the project.
                index = mNames.Count - 1;
            }
            return index;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        [NonSerialized] private float mAspect = -1f;

        public float aspect
        {
            get { return mAspect > 0f ? mAspect : (float)Screen.width / Screen.height; }
            set { mAspect = value; }
        }

        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main
        {
            get { return Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera"); }
        }

        public Ray ViewportPointToRay(Vector3 _viewport)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Transform t = transform;
            Vector3 dir = t.forward + t.right * ((_viewport.x * 2f - 1f) * tan * aspect) + t.up * ((_viewport.y * 2f - 1f) * tan);
            // The ray starts at the camera's position, not on its near plane as the engine's does,
            // and the viewport's z is ignored.
            return new Ray(t.position, dir);
        }

        public Ray ScreenPointToRay(Vector3 _position)
        {
            return ViewportPointToRay(new Vector3(_position.x / Screen.width, _position.y / Screen.height, 0f));
        }
    }

    public class Material : Object
    {
        public Vector2 mainTextureScale = new Vector2(1, 1);
    }

    public class Renderer : Component
    {
        /// <summary>
        /// This is a plain field, so reading it never copies the material, while the engine gives
        /// each renderer its own instance on first access.
        /// </summary>
        public Material material = new Material();
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        [NonSerialized] private readonly Dictionary<int, Vector3> mPositions = new Dictionary<int, Vector3>();

        public void SetPosition(int _index, Vector3 _position) { mPositions[_index] = _position; }
        public Vector3 GetPosition(int _index) { return mPositions.TryGetValue(_index, out Vector3 p) ? p : Vector3.zero; }
    }
}
