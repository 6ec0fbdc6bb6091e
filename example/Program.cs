// The host's part, as the game and the mod loader do it: the game's shader, bodies and strings, then
// the plugin loaded, the strings loaded and the body catalog made available.
using System;
using System.Collections.Generic;
using Kiryu;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

Addressables.Register("RoR2/Base/Shaders/HGStandard.shader", new Shader { name = "HGStandard" });

GameObject loader = new("LoaderBody");
GameObject model = new("mdlLoader");
loader.AddComponent<ModelLocator>().modelTransform = model.transform;
foreach (string rendererName in new[] { "LoaderArms", "LoaderBodyMesh", "LoaderMechMesh" }) {
    GameObject child = new(rendererName);
    child.AddComponent<Renderer>();
    child.transform.SetParent(model.transform);
}
SkinDef[] skins = { new() { name = "skinLoaderDefault", nameToken = "LOADER_SKIN_DEFAULT_NAME" }, new() { name = "skinLoaderAlt", nameToken = "LOADER_SKIN_ALT_NAME" } };
model.AddComponent<ModelSkinController>().skins = skins;
BodyCatalog.SetBodyPrefabs(new GameObject("CommandoBody"), loader);

Language language = new(new Dictionary<string, string> {
    ["LOADER_SKIN_DEFAULT_NAME"] = "Default",
    ["LOADER_SKIN_ALT_NAME"] = "Classic",
});

new GameObject("BepInEx_Manager").AddComponent<KiryuPlugin>();
language.LoadStrings();
BodyCatalog.availability.MakeAvailable();

foreach (SkinDef skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(loader)]) {
    Console.WriteLine($"{skin.name}: \"{language.GetString(skin.nameToken)}\"");
    foreach (CharacterModel.RendererInfo info in skin.rendererInfos ?? [])
        Console.WriteLine($"  renderer {info.renderer.gameObject.name}: material {info.defaultMaterial.name}, shader {info.defaultMaterial.shader.name}");
    foreach (SkinDef.MeshReplacement replacement in skin.meshReplacements ?? [])
        Console.WriteLine($"  renderer {replacement.renderer.gameObject.name}: mesh {replacement.mesh?.name ?? "none"}");
}
