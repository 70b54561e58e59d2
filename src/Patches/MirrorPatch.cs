/*
 * Skips MirrorReflection.OnWillRenderObject, and with it the reflection render, unless every one
 * of four tests passes. The mirror's renderer must be enabled with a material, and the rendering
 * camera must be a game camera during play. The camera must also be on the mirror's front side,
 * and the renderer's bounds must lie inside its frustum.
 */
using HarmonyLib;
using UnityEngine;
using PeakOptimizer.Configuration;

namespace PeakOptimizer.Patches
{
    [HarmonyPatch(typeof(MirrorReflection))]
    public static class MirrorOptimizationPatch
    {
        /// <summary>
        /// Reused by every call so no plane array is allocated per render.
        /// </summary>
        private static readonly Plane[] FrustumPlanes = new Plane[6];

        [HarmonyPatch("OnWillRenderObject")]
        [HarmonyPrefix]
        public static bool OnWillRenderObject_Prefix(MirrorReflection __instance)
        {
            if (!OptimizationConfig.MasterEnabled.Value || !OptimizationConfig.OptimizeMirrorRenders.Value)
            {
                return true;
            }

            Renderer renderer = __instance.GetComponent<Renderer>();
            if (!renderer || !renderer.enabled || !renderer.sharedMaterial)
            {
                return false;
            }

            Camera camera = Camera.current;
            if (camera == null)
            {
                return false;
            }

            if (Application.isPlaying && camera.cameraType != CameraType.Game)
            {
                return false;
            }

            Transform t = __instance.transform;
            Vector3 dirToCam = (camera.transform.position - t.position).normalized;
            // The mirror faces along its transform's up axis; a dot of 0.02 or less means the
            // camera is behind the surface or nearly in its plane, about 89 degrees or more off
            // the normal.
            if (Vector3.Dot(t.up, dirToCam) <= 0.02f)
            {
                return false;
            }

            GeometryUtility.CalculateFrustumPlanes(camera, FrustumPlanes);
            if (!GeometryUtility.TestPlanesAABB(FrustumPlanes, renderer.bounds))
            {
                return false;
            }

            return true;
        }
    }
}
