/*
 * Adds an extra skin to the game's HuntressBody character using a mesh, material and icon packed
 * into an embedded asset bundle. Start loads the bundle, swaps the bundle material's shader for
 * the game's own HGStandard shader, hooks language loading to supply the skin's display name, and
 * defers skin creation until the body catalog is available. Skin creation runs with SkinDef.Awake
 * stubbed out, fills each SkinDef field through a labelled wrapper so a failure names the field,
 * then appends the skin to the body's ModelSkinController and the catalog. The static asset bundle
 * is shared by every step after Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using MonoMod.RuntimeDetour;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace GraveRobberOverHuntress
{
    [BepInPlugin(ModGuid, ModName, ModVer)]
    public class GraveRobberOverHuntressPlugin : BaseUnityPlugin
    {
        #region Constants
        public const string ModGuid = "com.DraviVia.GraveRobberOverHuntress";
        public const string ModName = "GraveRobberOverHuntress";
        public const string ModVer = "1.0.0";
        #endregion

        #region Fields And Properties
        /// <summary>
        /// Keeps a reference to each bundle material whose shader was swapped in
        /// LoadMaterialsWithReplacedShader.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();
        private static AssetBundle assetBundle;
        internal static GraveRobberOverHuntressPlugin Instance { get; private set; }
        internal static ManualLogSource InstanceLogger => Instance?.Logger;
        #endregion

        #region Private Classes
        /// <summary>
        /// Carries the label of the SkinDef field being set when that step threw, with the real
        /// error as the inner exception.
        /// </summary>
        private class FieldException : Exception
        {
            public FieldException(string message, Exception innerException) : base(message, innerException)
            {

            }
        }
        #endregion

        #region Unity Functions
        private void Start()
        {
            // Set before anything else because later steps log through InstanceLogger, which is
            // null until Instance is assigned.
            Instance = this;

            using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GraveRobberOverHuntress.draviviagraverobberoverhuntress"))
            {
                assetBundle = AssetBundle.LoadFromStream(manifestResourceStream);
            }
            // Skin creation needs the HuntressBody prefab, so it waits for the body catalog
            // instead of running here.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            // Detours Language.LoadStrings so the skin's name token exists whenever a language's
            // strings are loaded.
            HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings));
            ReplaceShaders();
        }
        #endregion

        #region Functions
        private static void ReplaceShaders()
        {
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader",
                "Assets/Resources/AudreyMaterial.mat");
        }

        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // WaitForCompletion blocks until the addressable shader is loaded, so every listed
            // material gets a ready shader.
            Shader shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
            foreach (string materialPath in materialPaths)
            {
                Material material = assetBundle.LoadAsset<Material>(materialPath);
                material.shader = shader;
                materialsWithRoRShader.Add(material);
            }
        }
        #endregion

        #region Hooks
        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            // The original load runs first, so the token below is set on top of the strings it
            // loaded.
            orig(self);

            self.SetStringByToken("DRAVIVIA_SKIN_AUDREYMODDEFINITION_NAME", "Audrey");
        }
        #endregion

        #region Mod Specific Functions
        /// <summary>
        /// Replaces SkinDef.Awake without calling orig, so the original Awake does not run while
        /// the hook is active.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {

        }

        private static void BodyCatalogInit()
        {
            // Awake is a non-public instance method, hence these binding flags.
            MethodInfo skinDefAwakeInfo = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
            // ScriptableObject.CreateInstance calls Awake, so this stub keeps SkinDef's own Awake
            // from running on the new skin before its fields are filled.
            HookEndpointManager.Add(skinDefAwakeInfo, new Action<Action<SkinDef>, SkinDef>(Nothing));
            AddHuntressBodyAudreyModDefinitionSkin();
            // A new delegate to the same static method compares equal to the one added, so this
            // removes that hook and later SkinDefs run their real Awake.
            HookEndpointManager.Remove(skinDefAwakeInfo, new Action<Action<SkinDef>, SkinDef>(Nothing));
        }

        /// <summary>
        /// Any failure logs a warning and leaves the body without the new skin; nothing is rethrown
        /// to the caller.
        /// </summary>
        private static void AddHuntressBodyAudreyModDefinitionSkin()
        {
            string bodyName = "HuntressBody";
            string skinName = "AudreyModDefinition";

            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);

                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin because \"" + bodyName + "\" doesn't exist");
                    return;
                }

                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();

                if(!modelLocator)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\" because it doesn't have \"ModelLocator\" component");
                    return;
                }

                // A missing modelTransform throws here and is logged by the general catch below.
                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController skinController = model ? model.GetComponent<ModelSkinController>() : null;

                if (!skinController)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }

                // Passing true includes inactive children, so the indices used below count every
                // renderer under the model.
                Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
                SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
                // Each TryCatchThrow step rethrows its error as a FieldException labelled with the
                // field name, which the first catch logs.
                TryCatchThrow("Icon", delegate ()
                {
                    skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\GraveRobberOverHuntress\\Icons\\AudreyModDefinitionIcon.png");
                });
                skin.name = skinName;
                skin.nameToken = "DRAVIVIA_SKIN_AUDREYMODDEFINITION_NAME";
                skin.rootObject = model;
                TryCatchThrow("Base Skins", delegate ()
                {
                    // An empty skins array throws here, and the error is reported under "Base
                    // Skins".
                    skin.baseSkins = new SkinDef[] { skinController.skins[0] };
                });
                TryCatchThrow("Unlockable Name", delegate ()
                {
                    // FirstOrDefault leaves unlockableDef null when no unlockable is named
                    // "Audrey".
                    skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == "Audrey");
                });
                TryCatchThrow("Game Object Activations", delegate ()
                {
                    skin.gameObjectActivations = new SkinDef.GameObjectActivation[]
                    {

                    };
                });
                TryCatchThrow("Renderer Infos", delegate()
                {
                    skin.rendererInfos = new CharacterModel.RendererInfo[]
                    {
                        new CharacterModel.RendererInfo
                        {
                            // Loads the same material path as ReplaceShaders, which is where its
                            // shader is switched to HGStandard.
                            defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/AudreyMaterial.mat"),
                            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                            ignoreOverlays = false,
                            renderer = renderers[10]
                        }
                    };
                });
                TryCatchThrow("Mesh Replacements", delegate ()
                {
                    skin.meshReplacements = new SkinDef.MeshReplacement[]
                    {
                        new SkinDef.MeshReplacement
                        {
                            mesh = null,
                            renderer = renderers[11]
                        },
                        new SkinDef.MeshReplacement
                        {
                            mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\GraveRobberOverHuntress\\Meshes\\Audrey.mesh"),
                            renderer = renderers[10]
                        }
                    };
                });
                TryCatchThrow("Minion Skin Replacements", delegate ()
                {
                    skin.minionSkinReplacements = new SkinDef.MinionSkinReplacement[]
                    {

                    };
                });
                TryCatchThrow("Projectile Ghost Replacements", delegate ()
                {
                    skin.projectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[]
                    {

                    };
                });
                // Array.Resize builds a new, longer array, so the skin goes in the last slot; with
                // 3 existing skins the array grows to 4 and the skin lands at index 3.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;

                // The catalog would still hold the old, shorter array after the resize, so the new
                // one is written back for this body's index.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
            }
            catch (FieldException err)
            {
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                InstanceLogger.LogWarning("Field causing issue: " + err.Message);
                InstanceLogger.LogError(err.InnerException);
            }
            catch (Exception err)
            {
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                InstanceLogger.LogError(err);
            }
        }

        /// <summary>
        /// A null action is skipped; any other error becomes a FieldException whose message is the
        /// given label.
        /// </summary>
        private static void TryCatchThrow(string message, Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception err)
            {
                throw new FieldException(message, err);
            }
        }
        #endregion
    }
}
