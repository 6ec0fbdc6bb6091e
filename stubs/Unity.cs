// Stand-in for the Unity engine: the members that the plugin and its host call, plain.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public string name;

        /// <summary>
        /// Only a null check here; Unity's operator also gives false for an object that was
        /// destroyed.
        /// </summary>
        public static implicit operator bool(Object obj) => obj is not null;

        // As the engine sends Awake and Start.
        internal void SendMessage(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class GameObject : Object {
        private readonly List<Component> components = new();
        public readonly Transform transform;

        public GameObject(string name) {
            this.name = name;
            transform = new() { gameObject = this };
        }

        public T AddComponent<T>() where T : Component, new() {
            T component = new() { gameObject = this };
            components.Add(component);
            component.SendMessage("Awake");
            // Start runs right after Awake here; Unity calls it later, before the first frame
            // update.
            component.SendMessage("Start");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    public class Component : Object {
        public GameObject gameObject;
    }

    public class Transform : Component {
        internal readonly List<Transform> children = new();

        /// <summary>
        /// Unlike Unity, this leaves the transform in its old parent's children, so a second
        /// SetParent lists it under both parents.
        /// </summary>
        public void SetParent(Transform parent) => parent.children.Add(this);
    }

    public class MonoBehaviour : Component { }
    public class Renderer : Component { }

    public class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject, new() {
            T instance = new();
            instance.SendMessage("Awake");
            return instance;
        }
    }

    public class Shader : Object { }

    public class Material : Object {
        public Shader shader;
    }

    public class Mesh : Object { }
    public class Sprite : Object { }

    // The bundle is a text file naming its assets, one a line.
    public class AssetBundle : Object {
        private Dictionary<string, Object> assets;

        public static AssetBundle LoadFromStream(Stream stream) =>
            new() { assets = new StreamReader(stream).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).ToDictionary(name => name, _ => (Object)null) };

        public T LoadAsset<T>(string name) where T : Object, new() =>
            assets.ContainsKey(name) ? (T)(assets[name] ??= new T { name = name }) : null;
    }
}

namespace UnityEngine.Rendering {
    public enum ShadowCastingMode { On }
}

namespace UnityEngine.AddressableAssets {
    public static class Addressables {
        // Filled by the host.
        public static readonly Dictionary<object, Object> assets = new();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object => new((T)assets[key]);
    }

    public readonly struct AsyncOperationHandle<T>(T result) {
        public T WaitForCompletion() => result;
    }
}
