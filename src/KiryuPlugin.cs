/*
 * Loads a bundled asset bundle when the plugin starts, moves the game's HGStandard shader onto a
 * bundled material, and adds a display string for the new skin's name token through a hook on
 * Language.LoadStrings. Once the body catalog is available, it builds a SkinDef for the LoaderBody
 * model and appends it to that model's ModelSkinController. While the skin is built, SkinDef.Awake
 * is hooked to a handler that does nothing, so the Awake that CreateInstance triggers does no
 * work; the hook is removed afterward. Each skin field is set through TryCatchThrow, so a failure
 * reaches the outer handler labelled with the field that caused it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Kiryu {
    [BepInPlugin("com.Quabeza.Kiryu", "Kiryu", "1.0.0")]
    public class KiryuPlugin : BaseUnityPlugin {
        /// <summary>
        /// Shared by shader replacement and skin construction, so Start must load it before calling
        /// either of them.
        /// </summary>
        private static AssetBundle assetBundle;
        /// <summary>
        /// Holds every material that ReplaceShaders has given the game's shader.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new();

        internal static KiryuPlugin Instance { get; private set; }
        /// <summary>
        /// Evaluates to null until Start has assigned Instance.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource InstanceLogger => Instance?.Logger;

        private void Start() {
            Instance = this;
            using (Stream assetBundleStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Kiryu.quabezakiryu"))
                assetBundle = AssetBundle.LoadFromStream(assetBundleStream);

            // Runs BodyCatalogInit once the catalog's bodies and skins exist, because the skin
            // code below looks up the prefab and writes into BodyCatalog.skins.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

            // Adds the skin name on every string load, so the token resolves in whichever language
            // is loaded.
            HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings));
            ReplaceShaders();
        }

        private static void ReplaceShaders() {
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", "Assets/Resources/KIryu.mat");
        }

        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths) {
            // WaitForCompletion blocks until the shader has loaded, so it is ready before any
            // material is assigned.
            Shader shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
            foreach (string materialPath in materialPaths) {
                Material material = assetBundle.LoadAsset<Material>(materialPath);
                material.shader = shader;
                materialsWithRoRShader.Add(material);
            }
        }

        private static void LanguageLoadStrings(Action<Language> orig, Language self) {
            // The original load runs first, so the custom value is set after the language's own
            // strings are in place.
            orig(self);
            self.SetStringByToken("QUABEZA_SKIN_KIRYUSKIN_NAME", "Kiryu");
        }

        private static void BodyCatalogInit() {
            MethodInfo method = typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);
            // Awake now runs Nothing instead of its own body, so the SkinDef created inside
            // AddLoaderBodyKiryuSkinSkin is not processed while its fields are still empty.
            HookEndpointManager.Add(method, new Action<Action<SkinDef>, SkinDef>(Nothing));

            AddLoaderBodyKiryuSkinSkin();

            // A new delegate to the same static method compares equal to the one added above, so
            // this detaches that hook.
            HookEndpointManager.Remove(method, new Action<Action<SkinDef>, SkinDef>(Nothing));
        }
        /// <summary>
        /// Never calls orig, so the body of SkinDef.Awake is skipped entirely.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self) { }

        private static void AddLoaderBodyKiryuSkinSkin() {
            string prefabName = "LoaderBody";
            string skinName = "KiryuSkin";
            try {
                GameObject prefab = BodyCatalog.FindBodyPrefab(prefabName);
                if (!prefab) {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{prefabName}\" doesn't exist");
                    return;
                }

                ModelLocator modelLocator = prefab.GetComponent<ModelLocator>();
                if (!modelLocator) {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{prefabName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }

                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController skinController = model ? model.GetComponent<ModelSkinController>() : null;
                if (!skinController) {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{prefabName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }

                // The true argument includes inactive children. The indices 1 and 2 used below
                // depend on the order of this array.
                Renderer[] childrenRenderers = model.GetComponentsInChildren<Renderer>(true);

                SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\Kiryu\Icons\KiryuSkinIcon.png"));

                skin.name = skinName;
                skin.nameToken = "QUABEZA_SKIN_KIRYUSKIN_NAME";
                skin.rootObject = model;
                // The first existing skin becomes the base. If the controller has no skins, the
                // index throws and is reported under "Base Skins".
                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[] { skinController.skins[0] });
                // Yields null if no unlockable has the cached name "Kiryu".
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == "Kiryu"));
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[] {
                    new() {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/KIryu.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = childrenRenderers[2]
                    }
                });
                // The second entry gives renderer 1 a null mesh.
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[] {
                    new() {
                        mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\Kiryu\Meshes\kiryu.mesh"),
                        renderer = childrenRenderers[2]
                    },
                    new() {
                        mesh = null,
                        renderer = childrenRenderers[1]
                    }
                });
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

                // Grows the array by one slot. For example, three skins become four, and the new
                // skin goes at index 3.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;
                // Writes the grown array back into the catalog entry for this body, so the catalog
                // holds the new skin as well.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(prefab)] = skinController.skins;
            } catch (FieldException e) {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{prefabName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            } catch (Exception e) {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{prefabName}\"");
                InstanceLogger.LogError(e);
            }
        }

        /// <summary>
        /// Rethrows any failure as a FieldException labelled with message. A null action does
        /// nothing.
        /// </summary>
        private static void TryCatchThrow(string message, Action action) {
            try {
                action?.Invoke();
            } catch (Exception e) {
                throw new FieldException(message, e);
            }
        }

        private class FieldException : Exception {
            public FieldException(string message, Exception innerException) : base(message, innerException) { }
        }

    }
}
