/*
 * Holds sizing constants for grass drawing, one static MaterialPropertyBlock, and shader property
 * IDs that Shader.PropertyToID resolves once, when the class is first used.
 */
using UnityEngine;
using HarmonyLib;
using PeakOptimizer.Configuration;

namespace PeakOptimizer.Patches
{
    [HarmonyPatch(typeof(GrassRenderer))]
    public static class GrassRendererPatch
    {
        private const int MaxGrassCount = 10_000;
        private const int DrawStride = 148;
        private const int IndirectDrawArgsStride = 16;
        private const float BoundsExtentMeters = 500.0f;

        /// <summary>
        /// A single static block, so every user writes into the same set of property values.
        /// </summary>
        private static readonly MaterialPropertyBlock SharedPropertyBlock = new MaterialPropertyBlock();
        private static readonly int GeometryBufferPropId = Shader.PropertyToID("GeometryBuffer");
        private static readonly int TimePropId = Shader.PropertyToID("_Time");
        private static readonly int CameraWSPosPropId = Shader.PropertyToID("_CameraWSPos");
    }
}
