/*
 * Runs the plugin against freshly built Huntress host objects and checks what it leaves behind.
 * That includes an AudreyModDefinition skin appended to the model's skin array and to the catalog,
 * along with its material, renderers, meshes and unlockable, its localized name, and the log
 * written when a host part or a field fails. Body builds the host with optional parts, Run resets
 * static state and takes the catalog from filled to available, and Skins reads the array back from
 * the model.
 */
using System;
using System.IO;
using System.Reflection;
using GraveRobberOverHuntress;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PluginTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so these fields start fresh, and Body records
        /// each child renderer so tests can check which ones the skin binds.
        /// </summary>
        private SkinDef defaultSkin = new SkinDef { name = "skinHuntressDefault" };
        private Renderer[] renderers = new Renderer[12];

        private GameObject Body(string name = "HuntressBody", bool modelLocator = true, bool skinController = true, int skins = 1, int rendererCount = 12)
        {
            GameObject body = new GameObject(name);
            GameObject model = new GameObject("mdlHuntress");
            if (modelLocator)
            {
                body.AddComponent<ModelLocator>().modelTransform = model.transform;
            }
            if (skinController)
            {
                // Any non-zero skins value gives the one default skin, and zero gives an empty
                // array.
                model.AddComponent<ModelSkinController>().skins = skins == 0 ? new SkinDef[0] : new SkinDef[] { defaultSkin };
            }
            // renderers[i] is the i-th renderer under the model, so fewer than twelve leaves the
            // last slots null.
            for (int i = 0; i < rendererCount; i++)
            {
                GameObject child = new GameObject("Renderer" + i);
                renderers[i] = child.AddComponent<Renderer>();
                child.transform.SetParent(model.transform);
            }
            return body;
        }

        private static string Run(GameObject body, params UnlockableDef[] unlockableDefs)
        {
            ContentManager.unlockableDefs = unlockableDefs;
            StringWriter log = new StringWriter();
            // The log stubs write to Console, so this captures the plugin's warnings and errors as
            // the returned text.
            Console.SetOut(log);
            // A fresh ResourceAvailability discards callbacks queued in earlier runs, which would
            // otherwise fire again at MakeAvailable.
            BodyCatalog.availability = new ResourceAvailability();
            new GameObject("Manager").AddComponent<GraveRobberOverHuntressPlugin>();
            BodyCatalog.SetBodyPrefabs(new GameObject[] { body });
            BodyCatalog.availability.MakeAvailable();
            return log.ToString();
        }

        private static SkinDef[] Skins(GameObject body)
        {
            return body.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<ModelSkinController>().skins;
        }

        [Fact]
        public void StartGivesTheBundleMaterialTheGameShader()
        {
            GameObject body = Body();
            Run(body);
            Material material = Skins(body)[1].rendererInfos[0].defaultMaterial;
            Assert.Equal("Assets/Resources/AudreyMaterial.mat", material.name);
            // The Addressables stub caches per key, so Same holds only if the material's shader
            // came from this key.
            Assert.Same(UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion(), material.shader);
        }

        [Fact]
        public void SkinIsAddedLastToTheControllerAndTheCatalog()
        {
            GameObject body = Body();
            Assert.Equal("", Run(body));
            SkinDef[] skins = Skins(body);
            Assert.Same(skins, BodyCatalog.skins[0]);
            Assert.Equal(new string[] { "skinHuntressDefault", "AudreyModDefinition" }, Array.ConvertAll(skins, skin => skin.name));
            SkinDef skin = skins[1];
            Assert.Equal(new SkinDef[] { defaultSkin }, skin.baseSkins);
            // With twelve renderers, the renderer info and the second mesh replacement use index
            // 10, and the first replacement gives index 11 no mesh.
            Assert.Same(renderers[10], skin.rendererInfos[0].renderer);
            Assert.Same(renderers[11], skin.meshReplacements[0].renderer);
            Assert.Null(skin.meshReplacements[0].mesh);
            Assert.Same(renderers[10], skin.meshReplacements[1].renderer);
            Assert.Equal("Assets\\SkinMods\\GraveRobberOverHuntress\\Meshes\\Audrey.mesh", skin.meshReplacements[1].mesh.name);
        }

        [Fact]
        public void SkinNameReadsAudreyEachTimeStringsLoad()
        {
            Run(Body());
            Language language = new Language();
            for (int i = 0; i < 2; i++)
            {
                language.LoadStrings();
                Assert.Equal("Audrey", language.GetLocalizedStringByToken("DRAVIVIA_SKIN_AUDREYMODDEFINITION_NAME"));
            }
        }

        [Theory]
        [InlineData("OtherBody", true, true, "skin because \"HuntressBody\" doesn't exist")]
        [InlineData("HuntressBody", false, true, "skin to \"HuntressBody\" because it doesn't have \"ModelLocator\" component")]
        [InlineData("HuntressBody", true, false, "skin to \"HuntressBody\" because it doesn't have \"ModelSkinController\" component")]
        public void MissingHostPartIsWarnedAndAddsNoSkin(string name, bool modelLocator, bool skinController, string warning)
        {
            string log = Run(Body(name, modelLocator, skinController));
            Assert.Equal("[Warning:GraveRobberOverHuntress] Failed to add \"AudreyModDefinition\" " + warning + Environment.NewLine, log);
            Assert.All(BodyCatalog.skins[0], skin => Assert.Same(defaultSkin, skin));
        }

        [Theory]
        [InlineData(0, 12, "Base Skins")]
        [InlineData(1, 10, "Renderer Infos")]
        public void FailingFieldIsNamedAndItsErrorLogged(int skins, int rendererCount, string field)
        {
            // Zero skins or ten renderers each make a step index past its array, so the
            // IndexOutOfRangeException is logged under that field's name and the skin arrays stay
            // as they were.
            GameObject body = Body(skins: skins, rendererCount: rendererCount);
            SkinDef[] before = Skins(body);
            string log = Run(body);
            Assert.Contains("[Warning:GraveRobberOverHuntress] Field causing issue: " + field + Environment.NewLine + "[Error:GraveRobberOverHuntress] System.IndexOutOfRangeException", log);
            Assert.Same(before, Skins(body));
            Assert.Same(before, BodyCatalog.skins[0]);
        }

        [Fact]
        public void UnlockableCachedAsAudreyLocksTheSkin()
        {
            UnlockableDef audrey = new UnlockableDef { cachedName = "Audrey" };
            GameObject body = Body();
            // Only the unlockable cached as Audrey is chosen, and with none registered the skin
            // has no unlockable.
            Run(body, new UnlockableDef { cachedName = "Other" }, audrey);
            Assert.Same(audrey, Skins(body)[1].unlockableDef);
            body = Body();
            Run(body);
            Assert.Null(Skins(body)[1].unlockableDef);
        }

        [Fact]
        public void SkinDefAwakeRunsAgainAfterTheSkinIsBuilt()
        {
            Run(Body());
            // A fresh SkinDef has null rendererInfos, so its Awake throws ArgumentNullException
            // from Select, which reflection wraps in TargetInvocationException, proving that Awake
            // runs normally once Run has returned.
            Assert.IsType<ArgumentNullException>(Assert.Throws<TargetInvocationException>(() => ScriptableObject.CreateInstance<SkinDef>()).InnerException);
        }
    }
}
