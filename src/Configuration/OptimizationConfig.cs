/*
 * Binds every optimizer setting to the BepInEx config file and exposes each one as a static
 * ConfigEntry that the patch classes read. Initialize must run before any patch executes, because
 * every property stays null until it is bound and the patches dereference them without a check.
 * Plugin.Awake calls it first. Patches read .Value on each call, so most toggles follow the live
 * entry once patches are applied. MasterEnabled is also checked once at startup, and when it is
 * false there Harmony patches nothing. Every toggle defaults to true.
 */
using BepInEx.Configuration;

namespace PeakOptimizer.Configuration
{
    public static class OptimizationConfig
    {
        // ==========================================
        // SECTION: GENERAL HOTPATH LOGGING
        // ==========================================
        public static ConfigEntry<bool> MasterEnabled { get; private set; }
        /// <summary>
        /// Read only in Plugin.Awake, so a change takes effect on the next start; when true it
        /// turns off Unity stack traces for every Log and Warning message in the process.
        /// </summary>
        public static ConfigEntry<bool> SuppressRepetitiveHotpathLogs { get; private set; }

        // ==========================================
        // SECTION: 1. Drawcalls Optimization
        // ==========================================
        public static ConfigEntry<bool> EnableGPUInstancingBatching { get; private set; }

        // ==========================================
        // SECTION: 2. DynamicBone Optimization
        // ==========================================
        public static ConfigEntry<bool> CullDistantDynamicBones { get; private set; }
        /// <summary>
        /// Meters from the main camera to the DynamicBone's transform; DynamicBoneOptimizerPatch
        /// squares it before comparing, so 40 is tested as 1600 against the squared distance.
        /// </summary>
        public static ConfigEntry<float> DynamicBoneMaxDistance { get; private set; }

        // ==========================================
        // SECTION: 3. Grass Optimization
        // ==========================================
        public static ConfigEntry<bool> OptimizeGrassFrustumCulling { get; private set; }

        // ==========================================
        // SECTION: 4. Island Mono-Behaviors (Gloom, Fog, SwingingAxe)
        // ==========================================
        public static ConfigEntry<bool> OptimizeGloomCalculations { get; private set; }
        public static ConfigEntry<bool> OptimizeFogUpdates { get; private set; }
        public static ConfigEntry<bool> OptimizeCitadelTraps { get; private set; }
        /// <summary>
        /// Meters from the main camera to a SwingingAxe; squared before use like
        /// DynamicBoneMaxDistance, so the default 60 is compared as 3600.
        /// </summary>
        public static ConfigEntry<float> CitadelTrapMaxDistance { get; private set; }

        // ==========================================
        // SECTION: 5. Mirror Optimizations
        // ==========================================
        public static ConfigEntry<bool> OptimizeMirrorRenders { get; private set; }

        // ==========================================
        // SECTION: 6. Crashes Fixes & Safety Guards
        // ==========================================
        public static ConfigEntry<bool> OptimizeBotPlayerSearch { get; private set; }

        // ==========================================
        // SECTION: 7. Grass & Environment Culling & Shadows
        // ==========================================
        public static ConfigEntry<bool> EnableDynamicShadowCasting { get; private set; }
        public static ConfigEntry<bool> CullDistantMinorTargets { get; private set; }

        // ==========================================
        // SECTION: 8. HBAO Performance Optimizations
        // ==========================================
        public static ConfigEntry<bool> OptimizeHBAOPerformance { get; private set; }

        // ==========================================
        // SECTION: 9. Ambience & Spatial Audio Optimization
        // ==========================================
        public static ConfigEntry<bool> OptimizeVoiceObscurance { get; private set; }

        /// <summary>
        /// Bind returns the value already saved in the file under the same section and key, and
        /// uses the default given here only when none exists; changing a section or key string
        /// therefore leaves a user's saved setting behind.
        /// </summary>
        public static void Initialize(ConfigFile config)
        {
            MasterEnabled = config.Bind("General", "Enabled", true, "Master switch to enable or disable all Dalberex Optimizer custom patches.");
            SuppressRepetitiveHotpathLogs = config.Bind("General", "SuppressRepetitiveHotpathLogs", true, "Disables stack trace string allocation (50-150 bytes per call) for repetitive hot-path logs (Bot.LookForPlayerHead, etc.). This eliminates memory spikes and Sudden Frame Drops during frequent calls.");

            // Gates GPUInstancingBatchingPatch.BatchSceneMaterials, which turns on instancing for
            // the materials of every active MeshRenderer in the scene, not just rocks and decor.
            EnableGPUInstancingBatching = config.Bind("Section 1: Drawcalls", "EnableGPUInstancingBatching", true, "Enables enableInstancing on static meshes spawned during generation in RockSpawner and DecorSpawner to batch drawcalls.");
            
            CullDistantDynamicBones = config.Bind("Section 2: DynamicBone", "CullDistantDynamicBones", true, "Disables DynamicBone execution if beyond max distance from camera to optimize CPU overhead.");
            DynamicBoneMaxDistance = config.Bind("Section 2: DynamicBone", "DynamicBoneMaxDistance", 40f, "Max distance to enable DynamicBone CPU updates.");

            // Gates the replacement of GrassChunking.ShouldDrawChunk, which also limits drawing to
            // the 3×3×3 block of chunks around the camera.
            OptimizeGrassFrustumCulling = config.Bind("Section 3: Grass", "OptimizeGrassFrustumCulling", true, "Adds early frustum culling check to skip GPU dispatch of distant grass chunks.");

            // Gates three prefixes in GloomOptimizationPatch: the pairwise scout distance check,
            // the perch search and the sight-distance precheck.
            OptimizeGloomCalculations = config.Bind("Section 4: Island", "OptimizeGloomCalculations", true, "Optimizes Gloom bird sight check distance math.");
            // Gates the full replacement of Fog.MakePlayerCold for the local character.
            OptimizeFogUpdates = config.Bind("Section 4: Island", "OptimizeFogUpdates", true, "Replaces Foreach loops with static init delegates in Fog updates.");
            OptimizeCitadelTraps = config.Bind("Section 4: Island", "OptimizeCitadelTraps", true, "Disables update frames of swinging axe traps beyond the configured distance.");
            CitadelTrapMaxDistance = config.Bind("Section 4: Island", "CitadelTrapMaxDistance", 60f, "Max distance to run Citadel trap pendulum updates.");

            OptimizeMirrorRenders = config.Bind("Section 5: Mirrors", "OptimizeMirrorRenders", true, "Stops mirror reflection cameras from rendering when not visible or applicable.");

            // When true, BotSearchPatch replaces the whole LookForPlayerHead search rather than
            // wrapping it.
            OptimizeBotPlayerSearch = config.Bind("Section 6: Stability", "OptimizeBotPlayerSearch", true, "Adds null checks to Bot target head search tracking.");

            EnableDynamicShadowCasting = config.Bind("Section 7: Foliage & Shadows", "EnableDynamicShadowCasting", true, "Disables shadow casting for non-static, distant foliage/minor colliders to optimize shadow map draw calls.");
            CullDistantMinorTargets = config.Bind("Section 7: Foliage & Shadows", "CullDistantMinorTargets", true, "Disables renderer for minor environmental small objects beyond a distance.");

            // When true, HBAOOptimizationPatch writes fixed distance, resolution and quality
            // values to the active HBAO component after every PostHandler.LateUpdate.
            OptimizeHBAOPerformance = config.Bind("Section 8: HBAO Performance", "OptimizeHBAOPerformance", true, "Lowers HBAO settings dynamically based on base settings to boost FPS by 15-25%.");

            // Gates a single-entry cache on LightVolume.SamplePositionAlpha that reuses the last
            // result for up to 0.05 seconds and 0.25 meters.
            OptimizeVoiceObscurance = config.Bind("Section 9: Ambience & Audio", "OptimizeVoiceObscurance", true, "Caches voice ducking and spatial light volume raycasts for 0.05s to eliminate audio-thread CPU spikes and G-Force takeoff stutters.");
        }
    }
}
