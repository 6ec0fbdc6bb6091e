// The host's part, as the game and the mod loader do it.
using System;
using Kiryu;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

// Addressables.LoadAssetAsync finds the shader under this key, and its name shows in each
// material's printout.
Addressables.assets["RoR2/Base/Shaders/HGStandard.shader"] = new Shader { name = "HGStandard" };

// GetComponentsInChildren on the model returns these renderers in the order they were added: Arms,
// Body, Mech.
GameObject loader = new("LoaderBody"), model = new("mdlLoader");
loader.AddComponent<ModelLocator>().modelTransform = model.transform;
foreach (string rendererName in new[] { "Arms", "Body", "Mech" })
    new GameObject(rendererName).AddComponent<Renderer>().gameObject.transform.SetParent(model.transform);
SkinDef[] skins = [new() { name = "Default", nameToken = "DEFAULT" }, new() { name = "Alt", nameToken = "ALT" }];
model.AddComponent<ModelSkinController>().skins = skins;
// CommandoBody takes index 0 and LoaderBody index 1, so BodyCatalog.skins needs an empty row 0.
BodyCatalog.SetBodyPrefabs(new GameObject("CommandoBody"), loader);
BodyCatalog.skins = [[], skins];
Language language = new(new() { ["DEFAULT"] = "Loader", ["ALT"] = "Classic" });

// AddComponent sends Awake and Start at once, so the plugin starts before the strings load and
// before the catalog is available.
new GameObject("BepInEx_Manager").AddComponent<KiryuPlugin>();
language.LoadStrings();
BodyCatalog.availability.MakeAvailable();

foreach (SkinDef skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(loader)]) {
    Console.WriteLine($"{skin.name}: \"{language.GetString(skin.nameToken)}\"");
    // The skins built here leave these arrays null; only a skin with them filled prints renderer
    // lines.
    foreach (CharacterModel.RendererInfo info in skin.rendererInfos ?? [])
        Console.WriteLine($"  renderer {info.renderer.gameObject.name}: material {info.defaultMaterial.name}, shader {info.defaultMaterial.shader.name}");
    foreach (SkinDef.MeshReplacement replacement in skin.meshReplacements ?? [])
        Console.WriteLine($"  renderer {replacement.renderer.gameObject.name}: mesh {replacement.mesh?.name ?? "none"}");
}
