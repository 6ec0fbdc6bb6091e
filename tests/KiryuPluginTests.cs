/*
 * Xunit checks on KiryuPlugin. Each test builds a fresh catalog with StartWorld, which adds the
 * plugin last. The test then makes the catalog available or loads strings, and reads back the
 * skins, the strings or the console log. StartWorld points Console output at the test's own
 * StringWriter, so the log assertions read what that world writes. The theory covers each logged
 * reason for adding no skin.
 */
using System;
using System.IO;
using System.Linq;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Kiryu.Tests;

// One class, so run one by one: the plugin, catalog and detours are process-wide.
public class KiryuPluginTests {
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own log and its own shader.
    /// </summary>
    private readonly StringWriter log = new();
    private readonly Shader shader = new();

    // A new catalog of a Commando and a body with three renderers; the plugin started.
    private ModelSkinController StartWorld(SkinDef[] skins, string bodyName = "LoaderBody", bool withLocator = true) {
        Console.SetOut(log);
        Addressables.assets["RoR2/Base/Shaders/HGStandard.shader"] = shader;
        GameObject body = new(bodyName), model = new("model");
        if (withLocator)
            body.AddComponent<ModelLocator>().modelTransform = model.transform;
        for (int i = 0; i < 3; i++)
            new GameObject("renderer").AddComponent<Renderer>().gameObject.transform.SetParent(model.transform);
        // A null skins gives the model no ModelSkinController, so StartWorld returns null; the
        // theory uses this for a skinCount of -1.
        if (skins != null)
            model.AddComponent<ModelSkinController>().skins = skins;
        BodyCatalog.SetBodyPrefabs(new GameObject("CommandoBody"), body);
        BodyCatalog.skins = [[], skins];
        new GameObject("plugins").AddComponent<KiryuPlugin>();
        return model.GetComponent<ModelSkinController>();
    }

    [Fact]
    public void AddsKiryuSkinWithTheGameShaderAfterLoadersSkins() {
        UnlockableDef unlockable = new() { cachedName = "Kiryu" };
        ContentManager.unlockableDefs = [new(), unlockable];
        SkinDef[] skins = [new(), new()];
        ModelSkinController controller = StartWorld(skins);
        BodyCatalog.availability.MakeAvailable();

        // Index 2 follows the two skins passed in. The next asserts check that the array grew by
        // exactly this skin and that the catalog row is the same array object.
        SkinDef kiryu = controller.skins[2];
        Assert.Equal([.. skins, kiryu], controller.skins);
        Assert.Same(controller.skins, BodyCatalog.skins[1]);
        Assert.Equal(("KiryuSkin", "QUABEZA_SKIN_KIRYUSKIN_NAME", skins[0]), (kiryu.name, kiryu.nameToken, Assert.Single(kiryu.baseSkins)));
        Assert.Equal((controller.gameObject, unlockable), (kiryu.rootObject, kiryu.unlockableDef));
        Assert.NotNull(kiryu.icon);
        Renderer[] renderers = controller.gameObject.GetComponentsInChildren<Renderer>(true);
        CharacterModel.RendererInfo info = Assert.Single(kiryu.rendererInfos);
        Assert.Equal((renderers[2], "Assets/Resources/KIryu.mat", shader), (info.renderer, info.defaultMaterial.name, info.defaultMaterial.shader));
        // renderers[2] and renderers[1] are the third and second renderers that StartWorld adds.
        // Only the first replacement expects a mesh.
        Assert.Equal([(renderers[2], @"Assets\SkinMods\Kiryu\Meshes\kiryu.mesh"), (renderers[1], null)],
            kiryu.meshReplacements.Select(replacement => (replacement.renderer, replacement.mesh?.name)));
        // The no-op detour is gone: a new SkinDef wakes.
        Assert.Throws<NullReferenceException>(ScriptableObject.CreateInstance<SkinDef>);
    }

    [Fact]
    public void NamesTheSkinAfterTheGameLoadsItsStrings() {
        // Created before StartWorld, so LoadStrings runs after the plugin has started. The assert
        // shows that the game's own token is still there next to the skin's name.
        Language language = new(new() { ["GAME_TOKEN"] = "Game" });
        StartWorld([]);
        language.LoadStrings();

        Assert.Equal(("Kiryu", "Game"), (language.GetString("QUABEZA_SKIN_KIRYUSKIN_NAME"), language.GetString("GAME_TOKEN")));
    }

    [Theory]
    [InlineData("CommandoBody", true, 1, "\"LoaderBody\" doesn't exist")]
    [InlineData("LoaderBody", false, 1, "\"ModelLocator\" component")]
    [InlineData("LoaderBody", true, -1, "\"ModelSkinController\" component")]
    [InlineData("LoaderBody", true, 0, "Field causing issue: Base Skins", "IndexOutOfRangeException")]
    public void ReportsWhyNoSkinIsAdded(string bodyName, bool withLocator, int skinCount, params string[] expectedLog) {
        // Naming the body CommandoBody leaves no LoaderBody in the catalog. A skinCount of -1
        // builds no ModelSkinController. A count of 0 gives one with an empty skins array, which
        // the log ties to Base Skins and an IndexOutOfRangeException.
        ModelSkinController controller = StartWorld(skinCount < 0 ? null : new SkinDef[skinCount], bodyName, withLocator);
        BodyCatalog.availability.MakeAvailable();

        Assert.All(expectedLog, line => Assert.Contains(line, log.ToString()));
        // With no skin added, the array keeps skinCount entries; with no controller, the
        // null-coalescing gives -1.
        Assert.Equal(skinCount, controller?.skins.Length ?? -1);
    }
}
