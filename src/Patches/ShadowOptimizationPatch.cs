/*
 * Turns off shadow casting on active, non-static mesh renderers that SmallRockCullingPatch.IsMinor
 * counts as small. Initialize subscribes to scene loads once and runs a pass at once. Each scene
 * load, and each run of RockSpawner.Go or DecorSpawner.ExecuteImmediately through Harmony
 * postfixes, runs another pass so that new objects are caught. A pass does nothing unless both
 * MasterEnabled and EnableDynamicShadowCasting are on, and nothing here turns shadows back on.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using PeakOptimizer.Configuration;

namespace PeakOptimizer.Patches
{
    [HarmonyPatch]
    public static class ShadowOptimizationPatch
    {
        /// <summary>
        /// Stops a second Initialize from subscribing OnSceneLoaded again, which would run every
        /// pass twice per load.
        /// </summary>
        private static bool s_sceneHooked = false;

        public static void Initialize()
        {
            if (!s_sceneHooked)
            {
                SceneManager.sceneLoaded += OnSceneLoaded;
                s_sceneHooked = true;
            }
            DisableMinorShadows();
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            DisableMinorShadows();
        }

        public static void DisableMinorShadows()
        {
            if (!OptimizationConfig.MasterEnabled.Value || !OptimizationConfig.EnableDynamicShadowCasting.Value)
            {
                return;
            }

            // Objects that are inactive now are skipped, so one activated later keeps its shadows
            // until the next pass.
            MeshRenderer[] meshRenderers = Object.FindObjectsByType<MeshRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                MeshRenderer renderer = meshRenderers[i];
                if (renderer == null || renderer.gameObject.isStatic || !SmallRockCullingPatch.IsMinor(renderer))
                {
                    continue;
                }

                renderer.shadowCastingMode = ShadowCastingMode.Off;
            }
        }

        [HarmonyPatch(typeof(RockSpawner), "Go")]
        [HarmonyPostfix]
        public static void RockSpawner_Go_Postfix()
        {
            DisableMinorShadows();
        }

        [HarmonyPatch(typeof(DecorSpawner), "ExecuteImmediately")]
        [HarmonyPostfix]
        public static void DecorSpawner_ExecuteImmediately_Postfix()
        {
            DisableMinorShadows();
        }
    }
}
