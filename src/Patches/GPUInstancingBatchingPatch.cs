/*
 * Turns on GPU instancing for the shared materials of every active MeshRenderer in the scene. A
 * pass runs once from Initialize, again on every scene load, and after each RockSpawner.Go and
 * DecorSpawner.ExecuteImmediately, so objects spawned during generation are covered. Handled
 * material instance IDs go into a set that is emptied on each scene load. Each material is
 * therefore touched at most once per scene, while the renderer search itself repeats on every
 * pass.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using PeakOptimizer.Configuration;

namespace PeakOptimizer.Patches
{
    [HarmonyPatch]
    public static class GPUInstancingBatchingPatch
    {
        private static readonly HashSet<int> s_processedMaterialIds = new HashSet<int>();
        /// <summary>
        /// Guards the sceneLoaded subscription so a repeated Initialize call doesn't add the
        /// handler twice and batch twice per load.
        /// </summary>
        private static bool s_sceneHooked = false;

        public static void Initialize()
        {
            if (!s_sceneHooked)
            {
                SceneManager.sceneLoaded += OnSceneLoaded;
                s_sceneHooked = true;
            }
            BatchSceneMaterials();
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Clearing first keeps the set from growing across scenes and lets every material of
            // the new scene be visited again.
            s_processedMaterialIds.Clear();
            BatchSceneMaterials();
        }

        public static void BatchSceneMaterials()
        {
            if (!OptimizationConfig.MasterEnabled.Value || !OptimizationConfig.EnableGPUInstancingBatching.Value)
            {
                return;
            }

            // Inactive objects are excluded, so their materials are neither changed nor recorded,
            // and a later pass picks them up once they are active.
            MeshRenderer[] meshRenderers = Object.FindObjectsByType<MeshRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                MeshRenderer renderer = meshRenderers[i];
                if (renderer == null)
                {
                    continue;
                }

                // sharedMaterials are the material objects themselves, so the change reaches every
                // renderer using them, active or not.
                Material[] materials = renderer.sharedMaterials;
                for (int m = 0; m < materials.Length; m++)
                {
                    Material mat = materials[m];
                    if (mat == null)
                    {
                        continue;
                    }

                    int id = mat.GetInstanceID();
                    if (s_processedMaterialIds.Contains(id))
                    {
                        continue;
                    }

                    s_processedMaterialIds.Add(id);
                    if (!mat.enableInstancing)
                    {
                        mat.enableInstancing = true;
                    }
                }
            }
        }

        [HarmonyPatch(typeof(RockSpawner), "Go")]
        [HarmonyPostfix]
        public static void RockSpawner_Go_Postfix()
        {
            BatchSceneMaterials();
        }

        [HarmonyPatch(typeof(DecorSpawner), "ExecuteImmediately")]
        [HarmonyPostfix]
        public static void DecorSpawner_ExecuteImmediately_Postfix()
        {
            BatchSceneMaterials();
        }
    }
}
