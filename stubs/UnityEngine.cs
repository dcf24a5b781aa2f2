/*
 * Stand-in for the Unity engine: only the members that the mod calls, with no rendering, physics
 * or audio playback. World position is the parent's position plus localPosition (no rotation or
 * scale). Instantiate copies a hierarchy with every component as Unity does, and AssetBundle reads
 * the stand-in's own plain-text bundle format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public virtual string name { get; set; }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, true);

        /// <summary>
        /// Only a GameObject is handled here: for a component the as cast gives null and cloning
        /// throws. Unity instead copies the component's whole GameObject and returns the matching
        /// component on the copy.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            GameObject source = original as GameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = Clone(source, map);
            copy.name = source.name + "(Clone)";
            // Fields are copied only once every copy exists, so references inside the hierarchy
            // can be pointed at the copies.
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map);
            if (instantiateInWorldSpace)
                copy.transform.position = source.transform.position;
            copy.transform.SetParent(parent, instantiateInWorldSpace);
            return copy as T;
        }

        static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component component in source.components.Skip(1))
                map[component] = copy.AddComponent(component.GetType());
            foreach (Transform child in source.transform.children)
                Clone(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        // Public fields are the serialized data that Unity carries over to a copy.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo field in from.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                field.SetValue(to, Copy(field.GetValue(from), map));
        }

        static object Copy(object value, Dictionary<Object, Object> map)
        {
            if (value is Object reference)
                return map.TryGetValue(reference, out Object copy) ? copy : reference;
            if (value == null || value is string || value.GetType().IsValueType)
                return value;
            if (value is Array array)
            {
                var items = (Array)array.Clone();
                for (int i = 0; i < items.Length; i++)
                    items.SetValue(Copy(array.GetValue(i), map), i);
                return items;
            }
            if (value is IList list)
            {
                var items = (IList)Activator.CreateInstance(list.GetType());
                foreach (object item in list)
                    items.Add(Copy(item, map));
                return items;
            }
            // Unity serializes only classes marked [Serializable]; other objects stay shared.
            if (!value.GetType().IsSerializable)
                return value;
            object clone = MemberwiseCloneMethod.Invoke(value, null);
            CopyFields(value, clone, map);
            return clone;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public bool activeSelf { get; private set; } = true;
        public Transform transform => (Transform)components[0];

        /// <summary>
        /// Only the flag changes and no OnEnable or OnDisable runs, unlike Unity, which calls them
        /// on the object's behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Unity refuses a second copy of such a component and returns null.
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && components.Any(type.IsInstanceOfType))
                return null;
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Inactive GameObjects are searched and returned here. In Unity these parameterless
        /// GetComponentInChildren and GetComponentsInChildren calls skip inactive ones.
        /// </summary>
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent { get; private set; }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        /// <summary>
        /// Only direct children are matched, by exact name. Unity instead follows a name containing
        /// slashes as a path down the hierarchy.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(child => child.name == name);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
                position = world;
        }
    }

    public class MeshRenderer : Component
    {
        public bool enabled = true;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
    }

    public class AudioClip : Object { }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    /// <summary>
    /// Reads the stand-in's bundle format: one node a line, two spaces of indent a level, `Name` or
    /// `Name: Component, Component`; each top-level node is an asset of that name.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly List<GameObject> assets = new List<GameObject>();

        public AssetBundle(string path)
        {
            name = path;
            var open = new List<Transform>();
            foreach (string line in File.ReadAllLines(path).Where(l => l.Trim().Length > 0))
            {
                int depth = (line.Length - line.TrimStart(' ').Length) / 2;
                string[] parts = line.Trim().Split(':');
                var node = new GameObject(parts[0].Trim());
                foreach (string kind in parts.Skip(1).SelectMany(p => p.Split(',')).Select(k => k.Trim()))
                {
                    Type type = typeof(Object).Assembly.GetType("UnityEngine." + kind) ?? typeof(Object).Assembly.GetType("UnityEngine.UI." + kind)
                        ?? throw new InvalidDataException($"{path}: unknown component {kind} on {node.name}");
                    if (node.AddComponent(type) is AudioSource source)
                        source.clip = new AudioClip { name = node.name };
                }
                open.RemoveRange(depth, open.Count - depth);
                if (depth == 0)
                    assets.Add(node);
                else
                    node.transform.SetParent(open[depth - 1], false);
                open.Add(node.transform);
            }
        }

        /// <summary>
        /// A missing name throws KeyNotFoundException here, unlike Unity, whose LoadAsset returns
        /// null.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object =>
            assets.FirstOrDefault(asset => asset.name == name) as T ?? throw new KeyNotFoundException($"{this.name} holds no asset {name}");
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}
