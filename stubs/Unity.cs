// Stand-in for the Unity engine: the members that the plugin and its host call, plain.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public string name { get; set; }

        public static implicit operator bool(Object obj) => obj is not null;

        // Sends an engine message (Awake, Start) by name, as the engine does.
        internal void SendMessage(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class GameObject : Object {
        private readonly List<Component> components = new();
        public Transform transform { get; }

        public GameObject(string name) {
            this.name = name;
            transform = new() { gameObject = this };
        }

        public T AddComponent<T>() where T : Component, new() {
            T component = new() { gameObject = this };
            components.Add(component);
            component.SendMessage("Awake");
            component.SendMessage("Start");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => ComponentsInChildren<T>().ToArray();

        private IEnumerable<T> ComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.ComponentsInChildren<T>()));
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
    }

    public class Transform : Component {
        internal readonly List<Transform> children = new();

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
        public Shader shader { get; set; }
    }

    public class Mesh : Object { }

    public class Sprite : Object { }

    // The bundle is a text file naming its assets, one a line; each is made once, when first loaded.
    public class AssetBundle : Object {
        private string[] assetNames;
        private readonly Dictionary<string, Object> assets = new();

        public static AssetBundle LoadFromStream(Stream stream) {
            using StreamReader reader = new(stream);
            return new() { assetNames = reader.ReadToEnd().Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries) };
        }

        public T LoadAsset<T>(string name) where T : Object, new() {
            if (!assetNames.Contains(name))
                return null;
            if (!assets.TryGetValue(name, out Object asset))
                assets[name] = asset = new T { name = name };
            return asset as T;
        }
    }
}

namespace UnityEngine.Rendering {
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.AddressableAssets {
    public static class Addressables {
        private static readonly Dictionary<object, Object> assets = new();

        // The host's part: the game's asset at an address.
        public static void Register(object key, Object asset) => assets[key] = asset;

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object => new((T)assets.GetValueOrDefault(key));
    }

    public readonly struct AsyncOperationHandle<T>(T result) {
        public T WaitForCompletion() => result;
    }
}
