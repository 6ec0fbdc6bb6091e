// Stand-in for the game: its body catalog, skins, unlockables and language, plain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2 {
    public enum BodyIndex { None = -1 }

    public class ResourceAvailability {
        private bool available;
        private Action onAvailable;

        public void CallWhenAvailable(Action callback) {
            if (available)
                callback();
            else
                onAvailable += callback;
        }

        public void MakeAvailable() {
            available = true;
            onAvailable?.Invoke();
            onAvailable = null;
        }
    }

    public static class BodyCatalog {
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();
        public static ResourceAvailability availability = new();
        public static SkinDef[][] skins = Array.Empty<SkinDef[]>();

        // The host's part: the game's bodies, each with the skins of its model's ModelSkinController.
        // The catalog starts anew, not yet available.
        public static void SetBodyPrefabs(params GameObject[] prefabs) {
            bodyPrefabs = prefabs;
            skins = prefabs.Select(prefab => prefab.GetComponent<ModelLocator>()?.modelTransform.gameObject
                .GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
            availability = new();
        }

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(prefab => prefab.name == bodyName);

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

        // A skin wakes by working through its renderer infos, so it fails while they are still empty.
        private void Awake() {
            foreach (CharacterModel.RendererInfo rendererInfo in rendererInfos)
                _ = rendererInfo.renderer.name;
        }
    }

    public class Language {
        private readonly Dictionary<string, string> ownStrings;
        private Dictionary<string, string> strings = new();

        public Language(Dictionary<string, string> ownStrings) => this.ownStrings = ownStrings;

        // Not inlined, so that a hook on it is always reached.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings() => strings = new(ownStrings);

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

        public string GetString(string token) => strings.GetValueOrDefault(token, token);
    }
}

namespace RoR2.ContentManagement {
    public static class ContentManager {
        public static UnlockableDef[] unlockableDefs = Array.Empty<UnlockableDef>();
    }
}
