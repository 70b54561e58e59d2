/*
 * Sets every active terrain to draw instanced and raises its heightmap pixel error to at least 10.
 * This runs at Initialize and on each scene load, after a one-time subscription, and only
 * MasterEnabled gates it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using PeakOptimizer.Configuration;

namespace PeakOptimizer.Patches
{
    public static class TerrainAndScalingOptimizationPatch
    {
        private const float MinHeightmapPixelError = 10.0f;
        private static bool s_sceneHooked = false;

        public static void Initialize()
        {
            if (!s_sceneHooked)
            {
                SceneManager.sceneLoaded += OnSceneLoaded;
                s_sceneHooked = true;
            }
            OptimizeTerrains();
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            OptimizeTerrains();
        }

        public static void OptimizeTerrains()
        {
            if (!OptimizationConfig.MasterEnabled.Value)
            {
                return;
            }

            Terrain[] terrains = Terrain.activeTerrains;
            for (int i = 0; i < terrains.Length; i++)
            {
                Terrain terrain = terrains[i];
                if (terrain == null)
                {
                    continue;
                }

                terrain.drawInstanced = true;
                // The value is only ever raised: an error of 5 becomes 10, while one of 50 stays
                // 50, so a coarser setting is kept.
                if (terrain.heightmapPixelError < MinHeightmapPixelError)
                {
                    terrain.heightmapPixelError = MinHeightmapPixelError;
                }
            }
        }
    }
}
