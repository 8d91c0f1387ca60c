// Stand-in for the game's types, which no registry serves: only the members that the plug-in and the
// example call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2 {
    /// <summary>
    /// This class is empty here, while the game's console is a component that runs commands.
    /// </summary>
    public class Console { }

    public class Language {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        // The game reads its language files here; the stand-in has none, so the table starts anew.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings() => strings.Clear();

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

        public string GetLocalizedStringByToken(string token) => strings.TryGetValue(token, out var text) ? text : token;
    }

    public class ResourceAvailability {
        private bool available;
        private Action onAvailable;

        public void CallWhenAvailable(Action callback) {
            if (available) {
                callback();
            } else {
                onAvailable += callback;
            }
        }

        public void MakeAvailable() {
            available = true;
            onAvailable?.Invoke();
            onAvailable = null;
        }
    }

    /// <summary>
    /// This enum has no named values here, while the game's enum names -1 as None; FindBodyIndex
    /// still gives -1 for a prefab that is not in the catalog.
    /// </summary>
    public enum BodyIndex { }

    public static class BodyCatalog {
        public static readonly ResourceAvailability availability = new ResourceAvailability();
        public static SkinDef[][] skins = Array.Empty<SkinDef[]>();
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs) {
            bodyPrefabs = newBodyPrefabs;
            skins = bodyPrefabs.Select(body => body.GetComponent<ModelLocator>()?.modelTransform?.gameObject.GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
            availability.MakeAvailable();
        }

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(body => body.name == bodyName);

        public static BodyIndex FindBodyIndex(GameObject bodyPrefab) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
    }

    public class ModelLocator : MonoBehaviour {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour {
        public SkinDef[] skins;
    }

    public class CharacterModel : MonoBehaviour {
        public struct RendererInfo {
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public Renderer renderer;
        }
    }

    public class UnlockableDef : ScriptableObject {
        public string cachedName;
    }

    public class SkinDef : ScriptableObject {
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations;
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        public struct GameObjectActivation { }

        public struct MeshReplacement {
            public Mesh mesh;
            public Renderer renderer;
        }

        public struct MinionSkinReplacement { }

        public struct ProjectileGhostReplacement { }

        // Unity sends Awake when the skin is created; the stand-in has nothing to set up.
        private void Awake() { }
    }
}

namespace RoR2.ContentManagement {
    public static class ContentManager {
        public static UnlockableDef[] unlockableDefs = Array.Empty<UnlockableDef>();
    }
}
