/*
 * Skips CharacterItems.UpdatePocketBehaviors whenever its character, that character's player or
 * the player's itemSlots is null, and lets it run otherwise. It reads no config entry, so once
 * patched it can't be switched off at runtime.
 */
using HarmonyLib;
using UnityEngine;

namespace PeakOptimizer.Patches
{
    [HarmonyPatch(typeof(CharacterItems))]
    public static class CharacterItemsSafetyPatch
    {
        [HarmonyPatch("UpdatePocketBehaviors")]
        [HarmonyPrefix]
        public static bool UpdatePocketBehaviors_Prefix(Character ___character)
        {
            if (___character == null || ___character.player == null || ___character.player.itemSlots == null)
            {
                return false;
            }
            return true;
        }
    }
}
