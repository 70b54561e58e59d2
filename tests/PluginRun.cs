/*
 * Base for the test classes. Each test gets an empty scene, no settings file, and helpers to start
 * the plugin, spawn positioned components and advance frames. xUnit builds one instance per test
 * and calls Dispose after it, and the constructor also clears whatever an earlier test left
 * behind.
 */
using System;
using System.IO;
using PeakOptimizer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Harmony's patches and the plugin's settings are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeakOptimizer.Tests
{
    // Each test builds its own stand-in scene and loads the plugin into it as BepInEx does.
    public abstract class PluginRun : IDisposable
    {
        /// <summary>
        /// Relative to the working directory, under BepInEx/config, and named after the plugin's
        /// GUID.
        /// </summary>
        protected static readonly string ConfigPath = Path.Combine("BepInEx", "config", Plugin.PluginGuid + ".cfg");
        protected Plugin plugin;

        protected PluginRun()
        {
            Dispose();
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            // With the file gone the plugin starts from its defaults and writes them out, which
            // StartTests reads back.
            File.Delete(ConfigPath);
        }

        protected void StartPlugin(string settings = null)
        {
            // A plugin started earlier in the same test is destroyed first, which removes its
            // Harmony patches as StartTests checks, so a restart reads the new settings file.
            if (plugin)
            {
                Object.Destroy(plugin.gameObject);
            }
            if (settings != null)
            {
                File.WriteAllText(ConfigPath, settings);
            }
            plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }

        public void Dispose()
        {
            // Inactive objects are included, and so is SmallRockCullingPatch's culler host, which
            // a scene load alone would not remove.
            foreach (GameObject gameObject in Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                Object.Destroy(gameObject);
            }
        }

        protected static Vector3 At(float x, float y, float z) => new Vector3(x, y, z);

        /// <summary>
        /// Each call makes a new object named after T, so spawned components never share an object
        /// unless a test adds one later.
        /// </summary>
        protected static T Spawn<T>(float x, float y, float z) where T : Component, new()
        {
            var gameObject = new GameObject(typeof(T).Name);
            gameObject.transform.position = At(x, y, z);
            return gameObject.AddComponent<T>();
        }

        protected static Camera SpawnMainCamera(float x, float y, float z)
        {
            Camera camera = Spawn<Camera>(x, y, z);
            // MainCamera's Awake sets MainCamera.instance, which SmallRockCullingPatch reads.
            camera.gameObject.AddComponent<MainCamera>();
            return camera;
        }

        /// <summary>
        /// Each rock gets its own Material, so instancing is checked per rock.
        /// </summary>
        protected static MeshRenderer SpawnRock(float z)
        {
            MeshRenderer rock = Spawn<MeshRenderer>(0f, 0f, z);
            rock.sharedMaterial = new Material();
            return rock;
        }

        /// <summary>
        /// Each frame lasts the given number of seconds, or 0.02 s when none is given.
        /// </summary>
        protected static void RunFrames(int count, float seconds = 0.02f)
        {
            for (int i = 0; i < count; i++)
            {
                Time.RunFrame(seconds);
            }
        }
    }
}
