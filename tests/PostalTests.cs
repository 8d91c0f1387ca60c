using System.IO;
using Postal;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

// The body catalog is static, so all tests stay in this one class and run one at a time.
public class PostalTests {
    /// <summary>
    /// The catalog is set first, so it is already available when the plug-in starts. The returned
    /// text holds everything written to the console from the redirect on.
    /// </summary>
    private static string Start(params GameObject[] bodies) {
        BodyCatalog.SetBodyPrefabs(bodies);
        var log = new StringWriter();
        System.Console.SetOut(log);
        new GameObject("BepInEx_Manager").AddComponent<PostalPlugin>();
        return log.ToString();
    }

    /// <summary>
    /// Follows the path from body to ModelLocator to model to controller, and throws if any link is
    /// missing.
    /// </summary>
    private static ModelSkinController Controller(GameObject body) => body.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<ModelSkinController>();

    [Fact]
    public void AddsSkinToCommandoBody() {
        var unlockable = ScriptableObject.CreateInstance<UnlockableDef>();
        unlockable.cachedName = "postal";
        // The first unlockable has no cachedName, so a match must come from the name "postal" and
        // not from position 0.
        ContentManager.unlockableDefs = new[] { ScriptableObject.CreateInstance<UnlockableDef>(), unlockable };
        var commando = Host.Body("CommandoBody");
        var controller = Controller(commando);
        var defaultSkin = controller.skins[0];

        Start(Host.Body("MageBody"), commando);

        Assert.Equal(2, controller.skins.Length);
        var skin = controller.skins[1];
        // Index 6 is the last of the seven renderers that Host.Body puts under the model.
        var renderer = controller.gameObject.GetComponentsInChildren<Renderer>(true)[6];
        Assert.Equal("New Skin Definition", skin.name);
        Assert.Equal("TORSARIO_SKIN_NEW_SKIN_DEFINITION_NAME", skin.nameToken);
        Assert.Equal(new[] { defaultSkin }, skin.baseSkins);
        Assert.Same(unlockable, skin.unlockableDef);
        Assert.NotNull(skin.icon);
        var info = Assert.Single(skin.rendererInfos);
        Assert.Same(renderer, info.renderer);
        Assert.Equal("Assets/resource/postal.mat", info.defaultMaterial.name);
        Assert.Equal("RoR2/Base/Shaders/HGStandard.shader", info.defaultMaterial.shader.name);
        var replacement = Assert.Single(skin.meshReplacements);
        Assert.Same(renderer, replacement.renderer);
        Assert.EndsWith("Avg_Dude.mesh", replacement.mesh.name);
        // The controller's array went from one skin to two, so it is a new array, and the
        // catalog's Commando entry at index 1 must be that same array.
        Assert.Same(controller.skins, BodyCatalog.skins[1]);
    }

    [Fact]
    public void LoadStringsNamesTheSkin() {
        // No bodies are needed, because this test only checks what the loaded plug-in does to
        // LoadStrings.
        Start();
        var language = new Language();
        language.SetStringByToken("OTHER", "other");
        language.SetStringByToken("TORSARIO_SKIN_NEW_SKIN_DEFINITION_NAME", "old");

        // LoadStrings clears the table, so OTHER falls back to its token, while the skin's token
        // ends as "postal".
        language.LoadStrings();

        Assert.Equal("OTHER", language.GetLocalizedStringByToken("OTHER"));
        Assert.Equal("postal", language.GetLocalizedStringByToken("TORSARIO_SKIN_NEW_SKIN_DEFINITION_NAME"));
    }

    [Fact]
    public void SkinThatCannotBeAddedIsLoggedWithoutThrowing() {
        Assert.Contains("because \"CommandoBody\" doesn't exist", Start(Host.Body("MageBody")));
        // Each Start resets the catalog and loads a new plug-in, so each log holds only that run's
        // message.
        Assert.Contains("doesn't have \"ModelLocator\" component", Start(new GameObject("CommandoBody")));
        var noController = new GameObject("CommandoBody");
        noController.AddComponent<ModelLocator>().modelTransform = new GameObject("CommandoBodyModel").transform;
        Assert.Contains("doesn't have \"ModelSkinController\" component", Start(noController));

        var noSkins = Host.Body("CommandoBody");
        Controller(noSkins).skins = new SkinDef[0];
        // With no default skin, the base skins can't be set, so the log names that field and the
        // controller stays empty.
        Assert.Contains("Field causing issue: Base Skins", Start(noSkins));
        Assert.Empty(Controller(noSkins).skins);

        var noModel = new GameObject("CommandoBody");
        noModel.AddComponent<ModelLocator>();
        // A ModelLocator with no model transform fails with a NullReferenceException, which is
        // logged as a general failure that names no field.
        var log = Start(noModel);
        Assert.Contains("Failed to add \"New Skin Definition\" skin to \"CommandoBody\"", log);
        Assert.Contains("NullReferenceException", log);
        Assert.DoesNotContain("Field causing issue", log);
    }
}
