using System;
using System.IO;
using GraveRobberOverHuntress;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PluginTests
    {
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
                model.AddComponent<ModelSkinController>().skins = skins == 0 ? new SkinDef[0] : new SkinDef[] { defaultSkin };
            }
            for (int i = 0; i < rendererCount; i++)
            {
                GameObject child = new GameObject("Renderer" + i);
                renderers[i] = child.AddComponent<Renderer>();
                child.transform.SetParent(model.transform);
            }
            return body;
        }

        private static string Run(GameObject body)
        {
            StringWriter log = new StringWriter();
            Console.SetOut(log);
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
    }
}
