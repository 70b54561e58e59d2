/*
 * After every PostHandler.LateUpdate, lowers the HBAO effect in the handler's volume profile to a
 * 40 m maximum distance with 10 m falloff, half resolution and low quality. It acts only when the
 * profile holds an active HBAO component.
 */
using HarmonyLib;
using HorizonBasedAmbientOcclusion.Universal;
using UnityEngine;
using UnityEngine.Rendering;
using PeakOptimizer.Configuration;

namespace PeakOptimizer.Patches
{
    [HarmonyPatch(typeof(PostHandler))]
    public static class HBAOOptimizationPatch
    {
        private const float MaxAoDistanceMeters = 40.0f;
        private const float AoDistanceFalloffMeters = 10.0f;

        [HarmonyPatch("LateUpdate")]
        [HarmonyPostfix]
        public static void LateUpdate_Postfix(PostHandler __instance, Volume ___volume, AOSetting ___AOSetting)
        {
            if (!OptimizationConfig.MasterEnabled.Value || !OptimizationConfig.OptimizeHBAOPerformance.Value)
            {
                return;
            }

            // A missing volume, profile or AOSetting leaves the frame untouched.
            if (___volume == null || ___volume.sharedProfile == null || ___AOSetting == null)
            {
                return;
            }

            // sharedProfile is the profile asset itself, so these values reach every volume that
            // shares it; running after each LateUpdate means these four values are the ones in
            // place at the end of every frame's update.
            if (___volume.sharedProfile.TryGet(out HBAO hbaoComponent))
            {
                if (hbaoComponent.active)
                {
                    hbaoComponent.SetAoMaxDistance(MaxAoDistanceMeters);
                    hbaoComponent.SetAoDistanceFalloff(AoDistanceFalloffMeters);
                    hbaoComponent.SetResolution(HBAO.Resolution.Half);
                    hbaoComponent.SetQuality(HBAO.Quality.Low);
                }
            }
        }
    }
}
