/*
 * BepInEx entry point that binds the configuration, optionally turns off Unity stack traces,
 * applies every Harmony patch in the assembly, and then runs static initializers that need patched
 * code in place. When MasterEnabled is false at load, nothing is patched or initialized, so
 * switching it on later needs a restart.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using PeakOptimizer.Configuration;
using PeakOptimizer.Patches;
using UnityEngine;

namespace PeakOptimizer
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.dalberex.peakoptimizer";
        public const string PluginName = "Dalberex Optimizer";
        public const string PluginVersion = "1.0.2";

        private Harmony _harmony;
        internal static new ManualLogSource Logger { get; private set; }

        private void Awake()
        {
            Logger = base.Logger;

            // Initialize and bind BepInEx configs
            OptimizationConfig.Initialize(this.Config);

            if (!OptimizationConfig.MasterEnabled.Value)
            {
                Logger.LogInfo("Dalberex Optimizer is disabled in configuration.");
                return;
            }

            // Disable stack trace allocation on repetitive hot-path logs
            if (OptimizationConfig.SuppressRepetitiveHotpathLogs.Value)
            {
                // These calls are global: every Log and Warning message from any code in the game
                // loses its stack trace, while errors keep theirs.
                UnityEngine.Application.SetStackTraceLogType(UnityEngine.LogType.Log, StackTraceLogType.None);
                UnityEngine.Application.SetStackTraceLogType(UnityEngine.LogType.Warning, StackTraceLogType.None);
            }

            // Initialize Harmony and apply all C# patches
            try
            {
                _harmony = new Harmony(PluginGuid);
                // PatchAll scans this assembly for HarmonyPatch classes, so a new patch class is
                // picked up without registering it here.
                _harmony.PatchAll();

                // Initialize static optimizations after patching
                ShadowOptimizationPatch.Initialize();
                TerrainAndScalingOptimizationPatch.Initialize();
                // Runs after PatchAll; its first batching pass covers renderers already in the
                // scene, and its scene hook covers later loads.
                GPUInstancingBatchingPatch.Initialize();
                SmallRockCullingPatch.Initialize();

                Logger.LogInfo($"{PluginName} v{PluginVersion} initialized successfully with all surgical optimizations active.");
            }
            catch (System.Exception ex)
            {
                // A failure is logged rather than rethrown, so the plugin stays loaded, but any
                // initializers after the failing call don't run.
                Logger.LogError($"Failed to apply Harmony patches for {PluginName}: {ex}");
            }
        }

        private void OnDestroy()
        {
            // Null-conditional because _harmony is never created when the plugin was disabled at
            // load; UnpatchSelf removes only the patches made under this GUID.
            _harmony?.UnpatchSelf();
        }
    }
}
