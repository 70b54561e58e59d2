/*
 * Tests for what starting the plugin does before any game method is called: writing the settings
 * file, applying and removing Harmony patches, honouring the master switch, and the start-time
 * passes of the shadow, small-rock culling and terrain patches. Most build their objects first and
 * then start the plugin, so the start-time pass finds them.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using PeakOptimizer.Configuration;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using Object = UnityEngine.Object;

namespace PeakOptimizer.Tests
{
    public class StartTests : PluginRun
    {
        [Fact]
        public void StartWritesDefaultSettingsPatchesGameAndUnpatchesOnDestroy()
        {
            // Log and Warning stack traces are set to ScriptOnly first, so a later None can only
            // come from the plugin's start.
            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.ScriptOnly);
            Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.ScriptOnly);
            StartPlugin();

            string settings = File.ReadAllText(ConfigPath);
            Assert.Contains("[General]", settings);
            Assert.Contains("Enabled = true", settings);
            // Carriage returns are stripped so the check holds with either line ending.
            Assert.Contains("## Max distance to enable DynamicBone CPU updates.\nDynamicBoneMaxDistance = 40", settings.Replace("\r", ""));
            Assert.True(Harmony.HasAnyPatches(Plugin.PluginGuid));
            Assert.Equal(StackTraceLogType.None, Application.GetStackTraceLogType(LogType.Log));
            Assert.Equal(StackTraceLogType.None, Application.GetStackTraceLogType(LogType.Warning));

            // Destroying the plugin's object removes every patch under its GUID.
            Object.Destroy(plugin.gameObject);
            Assert.False(Harmony.HasAnyPatches(Plugin.PluginGuid));
        }

        [Fact]
        public void DisabledInSettingsFileLeavesGameUnpatched()
        {
            MeshRenderer rock = SpawnRock(5f);
            StartPlugin("[General]\nEnabled = false\n");

            Assert.False(OptimizationConfig.MasterEnabled.Value);
            Assert.False(Harmony.HasAnyPatches(Plugin.PluginGuid));
            // Started disabled, the plugin patches nothing and leaves an existing rock's material
            // alone, and the file keeps Enabled = false instead of the default.
            Assert.False(rock.sharedMaterial.enableInstancing);
            Assert.Contains("Enabled = false", File.ReadAllText(ConfigPath));
        }

        [Fact]
        public void MinorNonStaticRenderersStopCastingShadowsAtStartAndAfterSpawning()
        {
            MeshRenderer pebble = SpawnRock(5f), boulder = SpawnRock(5f), statue = SpawnRock(5f);
            // The boulder's largest side, 2.5 m, is past the 2 m minor limit, and the statue is
            // small but static, so only the pebble qualifies.
            boulder.size = At(1f, 2.5f, 1f);
            statue.gameObject.isStatic = true;
            StartPlugin();

            Assert.Equal(ShadowCastingMode.Off, pebble.shadowCastingMode);
            Assert.Equal(ShadowCastingMode.On, boulder.shadowCastingMode);
            Assert.Equal(ShadowCastingMode.On, statue.shadowCastingMode);

            // The spawner's postfix reruns the pass, so the rock it just made casts no shadow.
            Spawn<DecorSpawner>(0f, 0f, 5f).ExecuteImmediately();
            Assert.Equal(ShadowCastingMode.Off, Object.FindObjectsByType<MeshRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Last().shadowCastingMode);
        }

        [Fact]
        public void DistantMinorRendererIsCulledAndShowsAgainWhenCameraComesNear()
        {
            Camera camera = SpawnMainCamera(0f, 0f, 0f);
            // The near rock is 50 m and the far rock 100 m from the camera, against the 80 m
            // limit; the 3 m boulder is never collected, so it stays enabled at any distance.
            MeshRenderer nearRock = SpawnRock(50f), farRock = SpawnRock(100f), farBoulder = SpawnRock(100f);
            farBoulder.size = At(3f, 3f, 3f);
            StartPlugin();
            RunFrames(1);

            Assert.True(nearRock.enabled);
            Assert.False(farRock.enabled);
            Assert.True(farBoulder.enabled);

            // At z 60 the far rock is 40 m away. The first frame's check scheduled the next one
            // 0.25 s later, so the frame 0.1 s on skips and the one another 0.2 s on re-checks.
            camera.transform.position = At(0f, 0f, 60f);
            RunFrames(1, 0.1f);
            Assert.False(farRock.enabled); // re-checked every 0.25 s only
            RunFrames(1, 0.2f);
            Assert.True(farRock.enabled);
        }

        [Fact]
        public void TerrainsDrawInstancedWithPixelErrorRaisedToTen()
        {
            Terrain fine = Spawn<Terrain>(0f, 0f, 0f), coarse = Spawn<Terrain>(0f, 0f, 0f);
            // The fine terrain keeps its starting error, which the test expects raised to 10;
            // coarse starts at 50, above the floor, and is left unchanged.
            coarse.heightmapPixelError = 50f;
            StartPlugin();

            Assert.True(fine.drawInstanced);
            Assert.Equal(10f, fine.heightmapPixelError);
            Assert.Equal(50f, coarse.heightmapPixelError);
        }
    }
}
