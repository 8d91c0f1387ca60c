// The start: plays the host's part and prints CommandoBody's skins.
using RoR2;
using UnityEngine;

// Builds two bodies, Mage first and Commando second, and loads the plug-in onto a manager object.
// It then puts both bodies in the body catalog and fills the language table. Last, it prints each
// Commando skin's name and display name, then the material and shader of each renderer entry and
// the mesh of each mesh replacement.
new GameObject("BepInEx_Manager").AddComponent<Postal.PostalPlugin>();
var commando = Host.Body("CommandoBody");
BodyCatalog.SetBodyPrefabs(new[] { Host.Body("MageBody"), commando });
var language = new Language();
language.LoadStrings();
// Commando is at position 1 in the prefab array, so FindBodyIndex gives 1, which picks the skins
// that SetBodyPrefabs read from that body in the same order.
foreach (var skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(commando)]) {
    // A token with no string in the table prints as itself, so the default skin shows
    // COMMANDOBODY_DEFAULT_SKIN_NAME.
    System.Console.WriteLine($"{skin.name}: {language.GetLocalizedStringByToken(skin.nameToken)}");
    foreach (var info in skin.rendererInfos) {
        // The default skin has empty renderer and mesh lists, so these loops print only for skins
        // that have entries.
        System.Console.WriteLine($"  renderer {info.renderer.name}: {info.defaultMaterial.name} with {info.defaultMaterial.shader.name}");
    }
    foreach (var replacement in skin.meshReplacements) {
        System.Console.WriteLine($"  renderer {replacement.renderer.name}: mesh {replacement.mesh.name}");
    }
}

public static class Host {
    // A body as the game has it: a model with one default skin and seven renderers.
    public static GameObject Body(string name) {
        var body = new GameObject(name);
        var model = new GameObject($"{name}Model");
        model.transform.SetParent(body.transform);
        body.AddComponent<ModelLocator>().modelTransform = model.transform;
        for (int i = 0; i < 7; i++) {
            // Each renderer sits on its own child of the model, so a search of the model's
            // children finds them in this order, 0 to 6.
            new GameObject($"{name}Mesh{i}").AddComponent<Renderer>().gameObject.transform.SetParent(model.transform);
        }
        var defaultSkin = ScriptableObject.CreateInstance<SkinDef>();
        defaultSkin.name = $"{name}Default";
        defaultSkin.nameToken = $"{name.ToUpper()}_DEFAULT_SKIN_NAME";
        defaultSkin.rendererInfos = new CharacterModel.RendererInfo[0];
        defaultSkin.meshReplacements = new SkinDef.MeshReplacement[0];
        model.AddComponent<ModelSkinController>().skins = new[] { defaultSkin };
        return body;
    }
}
