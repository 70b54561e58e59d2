/*
 * Replaces Bot.LookForPlayerHead with a search that skips null or incomplete characters and
 * ragdolls instead of dereferencing them. Each non-bot character is tested in list order. It must
 * be in range and inside the view angle at its torso, and then have an unobstructed terrain line
 * from the searcher's head to its own head. The first character that passes is returned, not the
 * nearest, and the original runs only when the patch is switched off.
 */
using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;
using PeakOptimizer.Configuration;

namespace PeakOptimizer.Patches
{
    [HarmonyPatch(typeof(Bot))]
    public static class BotSearchPatch
    {
        [HarmonyPatch("LookForPlayerHead")]
        [HarmonyPrefix]
        public static bool LookForPlayerHead_Prefix(Bot __instance, Vector3 searcherHeadPos, float maxRange, float maxAngle, ref Vector3 ___lookDirection, ref Rigidbody __result)
        {
            if (!OptimizationConfig.MasterEnabled.Value || !OptimizationConfig.OptimizeBotPlayerSearch.Value)
            {
                return true;
            }

            // With no characters the result is null and the original is skipped.
            List<Character> characters = Character.AllCharacters;
            if (characters == null || characters.Count == 0)
            {
                __result = null;
                return false;
            }

            Vector3 botCenter = __instance.Center;
            Vector3 lookDir = ___lookDirection;

            for (int i = 0; i < characters.Count; i++)
            {
                Character player = characters[i];
                if (player == null || player.isBot || player.refs == null || player.refs.ragdoll == null)
                {
                    continue;
                }

                if (player.refs.ragdoll.partDict == null || !player.refs.ragdoll.partDict.TryGetValue(BodypartType.Torso, out Bodypart torso) || torso == null || torso.Rig == null)
                {
                    continue;
                }

                Vector3 torsoPos = torso.Rig.position;
                // Range and angle are measured from the bot's Center to the torso, while the line
                // check below runs from searcherHeadPos to the head.
                if (Vector3.Distance(botCenter, torsoPos) > maxRange)
                {
                    continue;
                }

                // Vector3.Angle returns degrees, so maxAngle is in degrees too; with maxAngle 45,
                // a torso 60 degrees off lookDirection is skipped.
                if (Vector3.Angle(torsoPos - botCenter, lookDir) > maxAngle)
                {
                    continue;
                }

                if (!player.refs.ragdoll.partDict.TryGetValue(BodypartType.Head, out Bodypart headPart) || headPart == null || headPart.Rig == null)
                {
                    continue;
                }

                Vector3 headPos = headPart.Rig.position;
                // A hit with no transform means no terrain lies between the two points, so the
                // head counts as visible.
                RaycastHit hit = HelperFunctions.LineCheck(searcherHeadPos, headPos, HelperFunctions.LayerType.TerrainMap, 0f, QueryTriggerInteraction.Ignore);
                if (!hit.transform)
                {
                    __result = headPart.Rig;
                    return false;
                }
            }

            // Reached when every character was filtered out or blocked.
            __result = null;
            return false;
        }
    }
}
