/*
 * Replaces GrassChunking.ShouldDrawChunk with two tests. A chunk is drawn only when it lies within
 * one chunk of the camera's chunk on every axis and its cube overlaps the camera frustum. Frustum
 * planes are computed at most once per frame into a shared static array and reused for every chunk
 * queried in that frame. The original never runs while the toggle is on.
 */
using HarmonyLib;
using UnityEngine;
using Unity.Mathematics;
using PeakOptimizer.Configuration;

namespace PeakOptimizer.Patches
{
    [HarmonyPatch(typeof(GrassChunking))]
    public static class GrassFrustumOptimizationPatch
    {
        private static Plane[] s_cameraPlanes = new Plane[6];
        private static int s_lastPlaneFrame = -1;
        private static readonly Vector3 s_chunkSizeVector = new Vector3(GrassChunking.CHUNK_SIZE, GrassChunking.CHUNK_SIZE, GrassChunking.CHUNK_SIZE);

        [HarmonyPatch("ShouldDrawChunk")]
        [HarmonyPrefix]
        public static bool ShouldDrawChunk_Prefix(int3 cameraChunk, int3 renderChunk, ref bool __result)
        {
            if (!OptimizationConfig.MasterEnabled.Value || !OptimizationConfig.OptimizeGrassFrustumCulling.Value)
            {
                return true;
            }

            // Example: camera chunk (0,0,0) and render chunk (2,0,0) differ by 2 on x, so the
            // chunk is hidden; this caps drawing at the 27 chunks of a 3×3×3 block.
            if (Mathf.Abs(cameraChunk.x - renderChunk.x) > 1 ||
                Mathf.Abs(cameraChunk.y - renderChunk.y) > 1 ||
                Mathf.Abs(cameraChunk.z - renderChunk.z) > 1)
            {
                __result = false;
                return false;
            }

            Camera cam = Camera.main;
            if (cam == null && MainCamera.instance != null)
            {
                cam = MainCamera.instance.GetComponent<Camera>();
            }

            // Without any camera there is nothing to cull against, so the chunk is drawn.
            if (cam == null)
            {
                __result = true;
                return false;
            }

            int frame = Time.frameCount;
            // Keyed on Time.frameCount, so the planes belong to whichever camera was found first
            // in that frame.
            if (s_lastPlaneFrame != frame)
            {
                GeometryUtility.CalculateFrustumPlanes(cam, s_cameraPlanes);
                s_lastPlaneFrame = frame;
            }

            // Treats chunk index i as spanning i × CHUNK_SIZE to (i + 1) × CHUNK_SIZE, so the
            // center sits half a chunk past the index on each axis; chunk (2,0,-1) centers at
            // (2.5, 0.5, -0.5) × CHUNK_SIZE.
            Vector3 chunkCenter = new Vector3(
                (renderChunk.x + 0.5f) * GrassChunking.CHUNK_SIZE,
                (renderChunk.y + 0.5f) * GrassChunking.CHUNK_SIZE,
                (renderChunk.z + 0.5f) * GrassChunking.CHUNK_SIZE
            );

            Bounds chunkBounds = new Bounds(chunkCenter, s_chunkSizeVector);

            if (!GeometryUtility.TestPlanesAABB(s_cameraPlanes, chunkBounds))
            {
                __result = false;
                return false;
            }

            __result = true;
            return false;
        }
    }
}
