// Stand-in for the Unity engine, which no registry serves: only the members that the plug-in and the
// example call, as plain .NET objects that render nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public string name { get; set; }

        public static implicit operator bool(Object obj) => obj != null;

        // Unity's messages (Awake, Start) are private methods found by name.
        internal static void SendMessage(object target, string message) {
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component {
        internal readonly List<Transform> children = new List<Transform>();

        public void SetParent(Transform parent) => parent.children.Add(this);
    }

    public class GameObject : Object {
        private readonly List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new() {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            SendMessage(component, "Awake");
            SendMessage(component, "Start");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            return components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }
    }

    public class ScriptableObject : Object {
        public static T CreateInstance<T>() where T : ScriptableObject, new() {
            var instance = new T();
            SendMessage(instance, "Awake");
            return instance;
        }
    }

    public class Renderer : Component { }

    public class Shader : Object { }

    public class Material : Object {
        public Shader shader { get; set; }
    }

    public class Mesh : Object { }

    public class Sprite : Object { }

    // A bundle is a text file of asset names, one a line; each asset is made blank on its first load.
    public class AssetBundle : Object {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream) {
            var bundle = new AssetBundle();
            foreach (var line in new StreamReader(stream).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) {
                bundle.assets[line] = null;
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object, new() {
            return assets.TryGetValue(name, out var asset) ? (T)(assets[name] = asset ?? new T { name = name }) : null;
        }
    }
}

namespace UnityEngine.Rendering {
    public enum ShadowCastingMode { On }
}

namespace UnityEngine.AddressableAssets {
    // The game's addressable assets are not here: each key loads a blank asset of that name.
    public static class Addressables {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object, new() {
            return new AsyncOperationHandle<T> { result = new T { name = key.ToString() } };
        }
    }

    public struct AsyncOperationHandle<T> {
        internal T result;

        public T WaitForCompletion() => result;
    }
}
