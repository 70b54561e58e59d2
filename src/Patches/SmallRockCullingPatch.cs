/*
 * Hides small mesh renderers that are far from the main camera and shows them again when the
 * camera comes near. CollectMinorRenderers fills a static set with active, enabled renderers whose
 * largest world bounds side is at most 2 m. It runs from Initialize, on each scene load, and after
 * RockSpawner.Go and DecorSpawner.ExecuteImmediately. A hidden MonoBehaviour kept across scene
 * loads calls CullDistantMinorRenderers at most every 0.25 s, and that call sets each member's
 * enabled flag by its distance. Both steps do nothing unless MasterEnabled and
 * CullDistantMinorTargets are on.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using PeakOptimizer.Configuration;

namespace PeakOptimizer.Patches
{
    [HarmonyPatch]
    public static class SmallRockCullingPatch
    {
        private const float MinorObjectMaxSizeMeters = 2.0f;
        private const float CullDistanceMeters = 80.0f;
        /// <summary>
        /// Comparing squared distances avoids a square root per renderer; 80 m gives 6400.
        /// </summary>
        private const float CullDistanceSqr = CullDistanceMeters * CullDistanceMeters;
        private const float RecheckIntervalSeconds = 0.25f;

        private static readonly HashSet<Renderer> s_minorRenderers = new HashSet<Renderer>();
        private static MinorTargetCuller s_culler;
        private static bool s_sceneHooked = false;

        public static void Initialize()
        {
            if (!s_sceneHooked)
            {
                SceneManager.sceneLoaded += OnSceneLoaded;
                s_sceneHooked = true;
            }

            // Unity's bool test is false for a destroyed component too, so a culler whose host was
            // destroyed is replaced rather than reused.
            if (!s_culler)
            {
                GameObject host = new GameObject("PeakOptimizer.MinorTargetCuller");
                Object.DontDestroyOnLoad(host);
                s_culler = host.AddComponent<MinorTargetCuller>();
            }
            CollectMinorRenderers();
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            CollectMinorRenderers();
        }

        // A minor object's largest side is at most MinorObjectMaxSizeMeters.
        public static bool IsMinor(Renderer renderer)
        {
            // Renderer.bounds is the world-space box, so rotation and scale count: a size of (1,
            // 2.5, 1) gives 2.5, which is not minor.
            Vector3 size = renderer.bounds.size;
            return Mathf.Max(size.x, Mathf.Max(size.y, size.z)) <= MinorObjectMaxSizeMeters;
        }

        // Culled renderers stay in the set, so they show again when the camera comes near.
        public static void CollectMinorRenderers()
        {
            if (!OptimizationConfig.MasterEnabled.Value || !OptimizationConfig.CullDistantMinorTargets.Value)
            {
                return;
            }

            MeshRenderer[] meshRenderers = Object.FindObjectsByType<MeshRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                MeshRenderer renderer = meshRenderers[i];
                // Disabled renderers are not added, but ones already in the set stay there. The
                // HashSet ignores repeats, so a rerun after spawning adds only the new renderers.
                if (renderer != null && renderer.enabled && IsMinor(renderer))
                {
                    s_minorRenderers.Add(renderer);
                }
            }
        }

        public static void CullDistantMinorRenderers()
        {
            if (!OptimizationConfig.MasterEnabled.Value || !OptimizationConfig.CullDistantMinorTargets.Value || MainCamera.instance == null)
            {
                return;
            }

            Vector3 camPos = MainCamera.instance.transform.position;
            // Destroyed renderers compare equal to null and are dropped before the loop, since
            // setting enabled on one would throw.
            s_minorRenderers.RemoveWhere(renderer => renderer == null);
            foreach (Renderer renderer in s_minorRenderers)
            {
                // Distance runs from the transform's position, not the bounds centre. With the
                // camera at the origin, a rock at z 100 gives 10000 > 6400 and is hidden; with the
                // camera at z 60 it gives 1600 and is shown again.
                renderer.enabled = (renderer.transform.position - camPos).sqrMagnitude <= CullDistanceSqr;
            }
        }

        [HarmonyPatch(typeof(RockSpawner), "Go")]
        [HarmonyPostfix]
        public static void RockSpawner_Go_Postfix()
        {
            CollectMinorRenderers();
        }

        [HarmonyPatch(typeof(DecorSpawner), "ExecuteImmediately")]
        [HarmonyPostfix]
        public static void DecorSpawner_ExecuteImmediately_Postfix()
        {
            CollectMinorRenderers();
        }

        private sealed class MinorTargetCuller : MonoBehaviour
        {
            private float _nextCheckTime;

            private void Update()
            {
                if (Time.time < _nextCheckTime)
                {
                    return;
                }

                // _nextCheckTime starts at 0, so the first Update checks at once; after that a
                // check runs only once time reaches 0.25 s past the previous one.
                _nextCheckTime = Time.time + RecheckIntervalSeconds;
                CullDistantMinorRenderers();
            }
        }
    }
}
