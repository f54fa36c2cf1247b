/*
 * Builds a minimal Huntress body in memory, with a model holding one default skin and twelve
 * renderer children. It then attaches the plugin, feeds the body to the catalog, makes the catalog
 * available and loads strings. Finally it prints every skin's name with its localized display
 * name, and the second skin's material, shader, renderer and meshes.
 */
using System;
using GraveRobberOverHuntress;
using RoR2;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            GameObject body = new GameObject("HuntressBody");
            GameObject model = new GameObject("mdlHuntress");
            body.AddComponent<ModelLocator>().modelTransform = model.transform;
            model.AddComponent<ModelSkinController>().skins = new SkinDef[] { new SkinDef { name = "skinHuntressDefault", nameToken = "HUNTRESS_SKIN_DEFAULT_NAME" } };
            // Twelve children are needed because the added skin binds renderers at indices 10 and
            // 11.
            for (int i = 0; i < 12; i++)
            {
                GameObject child = new GameObject("Renderer" + i);
                child.AddComponent<Renderer>();
                child.transform.SetParent(model.transform);
            }

            new GameObject("BepInEx_Manager").AddComponent<GraveRobberOverHuntressPlugin>();
            BodyCatalog.SetBodyPrefabs(new GameObject[] { body });
            BodyCatalog.availability.MakeAvailable();
            Language language = new Language();
            language.LoadStrings();

            SkinDef[] skins = BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)];
            foreach (SkinDef skin in skins)
            {
                Console.WriteLine(skin.name + " shown as \"" + language.GetLocalizedStringByToken(skin.nameToken) + "\"");
            }
            CharacterModel.RendererInfo rendererInfo = skins[1].rendererInfos[0];
            Console.WriteLine("  material " + rendererInfo.defaultMaterial.name + " with shader " + rendererInfo.defaultMaterial.shader.name + " on " + rendererInfo.renderer.gameObject.name);
            foreach (SkinDef.MeshReplacement meshReplacement in skins[1].meshReplacements)
            {
                // A replacement may carry no mesh, and Object's bool conversion turns that case
                // into the word none.
                Console.WriteLine("  mesh " + (meshReplacement.mesh ? meshReplacement.mesh.name : "none") + " on " + meshReplacement.renderer.gameObject.name);
            }
        }
    }
}
