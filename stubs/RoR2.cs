// Stand-in for the game: its body catalog, skins, unlockables and language, plain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2 {
    public enum BodyIndex { }

    public class ResourceAvailability {
        private Action onAvailable;
        private bool available;

        public void CallWhenAvailable(Action callback) {
            if (available)
                callback();
            else
                onAvailable += callback;
        }

        public void MakeAvailable() {
            available = true;
            onAvailable?.Invoke();
        }
    }

    public static class BodyCatalog {
        private static GameObject[] bodyPrefabs;
        public static ResourceAvailability availability;
        public static SkinDef[][] skins;

        // The host's part, with skins: a new catalog, not yet available.
        public static void SetBodyPrefabs(params GameObject[] prefabs) {
            bodyPrefabs = prefabs;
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

    public class CharacterModel {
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
        public struct MinionSkinReplacement { }
        public struct ProjectileGhostReplacement { }

        public struct MeshReplacement {
            public Mesh mesh;
            public Renderer renderer;
        }

        // Fails on a skin whose fields are still empty.
        private void Awake() {
            foreach (CharacterModel.RendererInfo rendererInfo in rendererInfos)
                _ = rendererInfo.renderer.name;
        }
    }

    public class Language(Dictionary<string, string> ownStrings) {
        private Dictionary<string, string> strings;

        // Not inlined, so that a hook on it is always reached.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings() => strings = new(ownStrings);

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

        /// <summary>
        /// An unknown token throws KeyNotFoundException in this stub, unlike the game, whose
        /// GetString gives back the token itself.
        /// </summary>
        public string GetString(string token) => strings[token];
    }
}

namespace RoR2.ContentManagement {
    public static class ContentManager {
        public static UnlockableDef[] unlockableDefs = [];
    }
}
