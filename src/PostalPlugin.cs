/*
 * Adds a custom skin for CommandoBody using assets from an asset bundle embedded in the plugin
 * assembly. Start loads that bundle first, because the shader swap and the skin builder both read
 * it. Start also hooks Language.LoadStrings so the skin's name token has text, and puts the game's
 * HGStandard shader on the bundled material. Once the body catalog is available, SkinDef.Awake is
 * detoured to an empty method while the skin is built. The new skin is appended to both the
 * model's ModelSkinController and BodyCatalog.skins, and then the detour is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Terminal = RoR2.Console;
using UnityEngine;
using BepInEx;
using RoR2;
using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;
using RoR2.ContentManagement;
using UnityEngine.AddressableAssets;

namespace Postal {
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class PostalPlugin : BaseUnityPlugin {
        public const string MODUID = "com.torsario.Postal";
        public const string MODNAME = "postal";
        public const string MODVERSION = "1.0.0";

        /// <summary>
        /// Holds the bundled materials whose shader was swapped; nothing in this class ever removes
        /// entries.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();
        private static AssetBundle assetBundle;
        internal static PostalPlugin Instance {
            get; private set;
        }
        /// <summary>
        /// Yields null until Start has assigned Instance.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource InstanceLogger => Instance?.Logger;

        /// <summary>
        /// Carries the label of the skin field whose assignment failed as Message, with the
        /// original exception as InnerException.
        /// </summary>
        private class FieldException : Exception {
            public FieldException(string message, Exception innerException) : base(message, innerException) { }
        }

        private void Start() {
            Instance = this;

            // The resource name is the namespace name "Postal" followed by ".torsariopostal", so
            // the embedded resource must use exactly that name.
            using (var manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"{nameof(Postal)}.torsariopostal")) {
                assetBundle = AssetBundle.LoadFromStream(manifestResourceStream);
            }

            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            // Every later call to Language.LoadStrings now goes through LanguageLoadStrings, which
            // receives the original method as orig.
            HookEndpointManager.Add(typeof(RoR2.Language).GetMethod(nameof(RoR2.Language.LoadStrings)), (Action<Action<RoR2.Language>, RoR2.Language>)LanguageLoadStrings);
            ReplaceShaders();
        }

        private static void ReplaceShaders() {
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader",
                                            "Assets/resource/postal.mat");
        }

        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths) {
            // WaitForCompletion blocks until the Addressables load finishes, so the shader is
            // ready before it is assigned.
            Shader shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
            foreach (var materialPath in materialPaths) {
                // If nothing is found at a path, LoadAsset returns null and the shader assignment
                // on the next line throws.
                Material material = assetBundle.LoadAsset<Material>(materialPath);
                material.shader = shader;
                materialsWithRoRShader.Add(material);
            }
        }


        private static void LanguageLoadStrings(Action<RoR2.Language> orig, RoR2.Language self) {
            // The original loader runs first, so the token set afterwards overrides any value it
            // loaded for the same token.
            orig(self);

            self.SetStringByToken("TORSARIO_SKIN_NEW_SKIN_DEFINITION_NAME", "postal");
        }

        /// <summary>
        /// Because orig is never invoked, SkinDef.Awake does nothing while this detour is
        /// installed.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self) {
            //In SkinCatalog SkinDef.Awake() tries to set the rendererInfos of the dummy skin GameObject and I really don't know why.
            //And why I have to deal with this.
            //So just hack it out (and yeah, I know that'll also stop from building properly but whatever)
        }

        private static void BodyCatalogInit() {
            // Awake is a non-public instance method, so GetMethod needs both binding flags to find
            // it.
            MethodInfo methodInfo = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
            // CreateInstance<SkinDef> below triggers Awake, so the detour must be in place before
            // the skin is built.
            HookEndpointManager.Add(methodInfo, (Action<Action<SkinDef>, SkinDef>)Nothing);

            // DEF Postal SKINS //

            ///	DEF New Skin Definition		///
            AddCommandoBodyNewSkinDefinitionSkin();


            // Removing the detour restores the normal Awake for every SkinDef created afterwards.
            HookEndpointManager.Remove(methodInfo, (Action<Action<SkinDef>, SkinDef>)Nothing);

            // DEF Postal SKINS //
        }


        ///	DEF New Skin Definition		///
        private static void AddCommandoBodyNewSkinDefinitionSkin() {
            string bodyName = "CommandoBody";
            string skinName = "New Skin Definition";
            // Each early return below logs a warning and leaves the skin arrays untouched.
            try {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                if (!bodyPrefab) {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
                    return;
                }
                var model = bodyPrefab.GetComponent<ModelLocator>();
                if (!model) {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }
                GameObject modelObject = model.modelTransform.gameObject;
                var skinController = modelObject ? modelObject.GetComponent<ModelSkinController>() : null;
                if (!skinController) {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                // includeInactive keeps disabled renderers in the array, and the fixed index used
                // below depends on this ordering.
                var renderers = modelObject.GetComponentsInChildren<Renderer>(includeInactive: true);

                var skin = ScriptableObject.CreateInstance<SkinDef>();
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\Postal\\Icons\\New Skin DefinitionIcon.png"));
                skin.name = skinName;
                skin.nameToken = "TORSARIO_SKIN_NEW_SKIN_DEFINITION_NAME";
                skin.rootObject = modelObject;

                // Uses the controller's first existing skin as the base; if the controller has no
                // skins, this throws and the error is reported under "Base Skins".
                TryCatchThrow("Base Skins", () => skin.baseSkins = new[] {//unique
                    skinController.skins[0]
                });
                // If no unlockable is named MODNAME ("postal"), FirstOrDefault returns null and
                // unlockableDef is left null.
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == MODNAME));
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
                // If the model has fewer than seven renderers, renderers[6] throws and the error
                // is reported under "Renderer Infos".
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[] {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/resource/postal.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[6]
                    }
                });
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new[] {
                    new SkinDef.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\Postal\\Meshes\\Avg_Dude.mesh"),
                        renderer = renderers[6]
                    }
                });
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());
                // Array.Resize copies the skins into a longer array; for example, 2 skins become
                // 3, with the new skin stored at index 2 on the next line.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;

                // The catalog keeps its own skins array for each body index, so the resized array
                // is written back to keep the catalog in step with the controller.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
            } catch (FieldException ex) {
                // Both the field label and the inner exception are logged, so the failing field
                // can be identified.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {ex.Message}");
                InstanceLogger.LogError(ex.InnerException);
            } catch (Exception ex) {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Turns any exception from the action into a FieldException labelled with message; a null
        /// action does nothing.
        /// </summary>
        private static void TryCatchThrow(string message, Action action) {
            try {
                action?.Invoke();
            } catch (Exception ex) {
                throw new FieldException(message, ex);
            }
        }
    }
}
