/*
 * Replaces three gloom routines with cheaper versions built on squared distances and early exits.
 * AllScoutsFoundEachOther checks every pair of scouts against the fog field's in-fog sight
 * distance. TryFindBestPerch picks the raven perch within 140 m of the lost scout whose average
 * distance to the other conscious scouts is closest to the ideal perch distance. It rejects any
 * empty perch that one of them can see. That visibility test goes through
 * StatusFieldGloom.CharacterCanSeePoint, whose prefix here rejects points too far away before the
 * original does the full check.
 */
using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;
using Peak;
using Peak.Island;
using PeakOptimizer.Configuration;

namespace PeakOptimizer.Patches
{
    [HarmonyPatch]
    public static class GloomOptimizationPatch
    {
        private const float MaxPerchSearchRadiusMeters = 140.0f;
        /// <summary>
        /// Equals 19600, so perch distances are tested without a square root.
        /// </summary>
        private const float MaxPerchSearchRadiusSqr = MaxPerchSearchRadiusMeters * MaxPerchSearchRadiusMeters;

        [HarmonyPatch(typeof(GloomVoiceConfuser), "AllScoutsFoundEachOther")]
        [HarmonyPrefix]
        public static bool AllScoutsFoundEachOther_Prefix(GloomVoiceConfuser __instance, List<Character> allScouts, StatusFieldGloom ___fogField, ref bool __result)
        {
            if (!OptimizationConfig.MasterEnabled.Value || !OptimizationConfig.OptimizeGloomCalculations.Value)
            {
                return true;
            }

            // Fewer than two scouts, or no fog field, counts as everyone having found each other.
            if (allScouts == null || allScouts.Count < 2 || ___fogField == null)
            {
                __result = true;
                return false;
            }

            float sightDist = ___fogField.InFogSightDistance;
            float sightDistSqr = sightDist * sightDist;

            int count = allScouts.Count;
            // Each unordered pair is visited once; the outer loop stops one early because the last
            // scout has no later partner.
            for (int i = 0; i < count - 1; i++)
            {
                Character a = allScouts[i];
                if (a == null)
                {
                    continue;
                }

                Vector3 posA = a.Center;

                for (int j = i + 1; j < count; j++)
                {
                    Character b = allScouts[j];
                    if (b == null)
                    {
                        continue;
                    }

                    float distSqr = (posA - b.Center).sqrMagnitude;
                    // Example: sight distance 30 gives 900; two scouts 31 m apart give 961 > 900,
                    // so the answer is false at once without checking further pairs. Null scouts
                    // are ignored, so a list with fewer than two non-null members also returns
                    // true.
                    if (distSqr > sightDistSqr)
                    {
                        __result = false;
                        return false;
                    }
                }
            }

            __result = true;
            return false;
        }

        [HarmonyPatch(typeof(GloomVoiceConfuser), "TryFindBestPerch")]
        [HarmonyPrefix]
        public static bool TryFindBestPerch_Prefix(GloomVoiceConfuser __instance, List<Character> allScouts, Character lostScout, RavenPerch[] ____validPerches, StatusFieldGloom ___fogField, float ___idealPerchDistance, ref RavenPerch bestPerch, ref bool __result)
        {
            if (!OptimizationConfig.MasterEnabled.Value || !OptimizationConfig.OptimizeGloomCalculations.Value)
            {
                return true;
            }

            // Assigned first so the out value is null on every path, including the early return.
            bestPerch = null;

            if (____validPerches == null || ____validPerches.Length == 0 || lostScout == null || allScouts == null || ___fogField == null)
            {
                __result = false;
                return false;
            }

            float minDeviation = float.MaxValue;
            Vector3 lostPos = lostScout.Center;

            for (int p = 0; p < ____validPerches.Length; p++)
            {
                RavenPerch perch = ____validPerches[p];
                if (perch == null || !perch.CanSpawnVoiceStealRavens)
                {
                    continue;
                }

                // An occupied perch is skipped only when its raven is leaving; a perch with a
                // staying raven remains a candidate.
                if (perch.IsOccupied && perch.PerchedRaven != null && perch.PerchedRaven.IsLeaving)
                {
                    continue;
                }

                Vector3 perchPos = perch.transform.position;
                if ((perchPos - lostPos).sqrMagnitude > MaxPerchSearchRadiusSqr)
                {
                    continue;
                }

                bool hasVisibility = false;
                float deviation = 0.0f;
                int validScouts = 0;

                for (int i = 0; i < allScouts.Count; i++)
                {
                    Character scout = allScouts[i];
                    if (scout == null || !scout.data.fullyConscious || ReferenceEquals(scout, lostScout))
                    {
                        continue;
                    }

                    // Visibility disqualifies only empty perches; for occupied ones it isn't
                    // tested, and every conscious scout other than the lost one adds to the
                    // deviation.
                    if (!perch.IsOccupied && ___fogField.CharacterCanSeePoint(scout, perchPos))
                    {
                        hasVisibility = true;
                        break;
                    }

                    // Example: ideal distance 20 with scouts 15 m and 28 m from the perch gives (5
                    // + 8) / 2 = 6.5.
                    validScouts++;
                    float dist = Vector3.Distance(scout.Center, perchPos);
                    deviation += Mathf.Abs(dist - ___idealPerchDistance);
                }

                // A perch with no other conscious scout has no average and is skipped; when
                // visibility ended the loop early, the partial sum is discarded.
                if (validScouts == 0 || hasVisibility)
                {
                    continue;
                }

                float avgDeviation = deviation / validScouts;
                // The strict comparison keeps the earlier perch on ties.
                if (avgDeviation < minDeviation)
                {
                    bestPerch = perch;
                    minDeviation = avgDeviation;
                }
            }

            __result = bestPerch != null;
            return false;
        }

        [HarmonyPatch(typeof(StatusFieldGloom), "CharacterCanSeePoint")]
        [HarmonyPrefix]
        public static bool CharacterCanSeePoint_Prefix(StatusFieldGloom __instance, Character seeker, Vector3 target, float ___sightDistanceThreshold, ref bool __result)
        {
            if (!OptimizationConfig.MasterEnabled.Value || !OptimizationConfig.OptimizeGloomCalculations.Value)
            {
                return true;
            }

            // Dead or fully passed-out seekers see nothing.
            if (seeker == null || seeker.data.dead || seeker.data.fullyPassedOut)
            {
                __result = false;
                return false;
            }

            // For the local player the camera position stands in for the eyes, and other
            // characters use their Center.
            Vector3 refPos = (ReferenceEquals(Character.localCharacter, seeker) && MainCamera.instance != null)
                ? MainCamera.instance.transform.position
                : seeker.Center;

            // Inside the gloom field the stored threshold applies, and outside it a fixed 300 m.
            // Only points beyond that limit are rejected here; anything closer falls through to
            // the original for the full test.
            float limit = __instance.PointInField(refPos) ? ___sightDistanceThreshold : 300.0f;
            float limitSqr = limit * limit;

            if ((target - refPos).sqrMagnitude > limitSqr)
            {
                __result = false;
                return false;
            }

            return true;
        }
    }
}
