/*
 * Tests that place game objects, start the plugin, and then either call a patched game method
 * directly or run frames so its Update-style callback fires, then check the outcome against the
 * rule the patch keeps. Most of these game methods bump a counter on every run, so a test can tell
 * whether the patch let the game's own method run. The counter stays put while the patch answers
 * by itself. Several tests then turn the patch's setting off mid-test and expect the counter to
 * move, which shows the setting is read on each call rather than only at start.
 */
using System.Collections.Generic;
using System.Linq;
using HorizonBasedAmbientOcclusion.Universal;
using Peak;
using Peak.Island;
using PeakOptimizer.Configuration;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace PeakOptimizer.Tests
{
    // Each job of an existing patch, driven the way the game calls the patched method.
    public class PatchTests : PluginRun
    {
        /// <summary>
        /// Builds a character at (x, 0, z) with a torso rigidbody at foot height and a head
        /// rigidbody 1 m up; withParts false leaves the ragdoll part dictionary empty.
        /// </summary>
        private static Character SpawnPlayer(float x, float z, bool withParts = true)
        {
            Character player = Spawn<Character>(x, 0f, z);
            if (withParts)
            {
                player.refs.ragdoll.partDict[BodypartType.Torso] = new Bodypart { Rig = Spawn<Rigidbody>(x, 0f, z) };
                player.refs.ragdoll.partDict[BodypartType.Head] = new Bodypart { Rig = Spawn<Rigidbody>(x, 1f, z) };
            }
            return player;
        }

        [Fact]
        public void BotFindsHeadOfFirstPlayerInRangeAngleAndSight()
        {
            StartPlugin();
            Bot bot = Spawn<Bot>(0f, 0f, 0f);
            Vector3 eye = At(0f, 1f, 0f);
            // With no characters spawned yet, the search finds nothing.
            Assert.Null(bot.LookForPlayerHead(eye, 50f, 30f));

            // These two stand where a head would be seen, about 20.6 m from the eye and about 14°
            // off +z, but one is flagged a bot and the other has no parts, so both must be passed
            // over.
            SpawnPlayer(-5f, 20f).isBot = true;
            SpawnPlayer(-5f, 20f, withParts: false);
            // From the eye, (-10, 60) is about 60.8 m away, past the 50 m range; (20, 10) is about
            // 63° off the +z look direction, past 30°.
            SpawnPlayer(-10f, 60f); // out of range
            SpawnPlayer(20f, 10f); // out of angle
            SpawnPlayer(0f, 20f); // behind the wall
            // This collider sits on the line from the eye to the head of the player at (0, 20).
            Spawn<Collider>(0f, 1f, 10f);
            Character target = SpawnPlayer(5f, 20f);

            // Only the player at (5, 20) passes every check, so its head rigidbody is expected.
            // Once it is destroyed nothing qualifies, and the counter staying at 0 shows the
            // game's own search never ran.
            Assert.Same(target.refs.ragdoll.partDict[BodypartType.Head].Rig, bot.LookForPlayerHead(eye, 50f, 30f));
            Object.Destroy(target.gameObject);
            Assert.Null(bot.LookForPlayerHead(eye, 50f, 30f));
            Assert.Equal(0, bot.headSearches);

            // With the setting off, the game's own search runs and bumps the counter.
            OptimizationConfig.OptimizeBotPlayerSearch.Value = false;
            bot.LookForPlayerHead(eye, 50f, 30f);
            Assert.Equal(1, bot.headSearches);
        }

        [Fact]
        public void PocketBehavioursRunOnlyWithCharacterPlayerAndItemSlots()
        {
            StartPlugin();
            // CharacterItems is added after the Character so its Awake finds one; the bare Spawn
            // in the array has no Character at all.
            CharacterItems ItemsOf(Player player)
            {
                Character character = Spawn<Character>(0f, 0f, 0f);
                character.player = player;
                return character.gameObject.AddComponent<CharacterItems>();
            }
            CharacterItems[] items =
            {
                Spawn<CharacterItems>(0f, 0f, 0f), ItemsOf(null), ItemsOf(new Player()), ItemsOf(new Player { itemSlots = new ItemSlot[3] }),
            };
            RunFrames(1);

            // Only the fourth, which has a character, a player and an item slot array, runs its
            // pocket update; a missing character, a null player or null slots each block it.
            Assert.Equal(new[] { 0, 0, 0, 1 }, items.Select(i => i.pocketUpdates));
        }

        [Fact]
        public void AxesSwingOnlyWithinTrapDistanceOfMainCamera()
        {
            SwingingAxe near = Spawn<SwingingAxe>(0f, 0f, 50f), far = Spawn<SwingingAxe>(0f, 0f, 70f);
            StartPlugin();
            RunFrames(1); // no main camera yet
            SpawnMainCamera(0f, 0f, 0f);
            RunFrames(1);
            // Without a main camera both axes swung in the first frame; with the camera at the
            // origin only the one 50 m away swung in the second, so the default limit lies between
            // 50 and 70 m.
            Assert.Equal(2, near.swings);
            Assert.Equal(1, far.swings);

            // Restarting with a settings file raises the limit to 100 m, so the axe 70 m away
            // swings again.
            StartPlugin("[Section 4: Island]\nCitadelTrapMaxDistance = 100\n");
            RunFrames(1);
            Assert.Equal(2, far.swings);

            // With the setting off, even an axe spawned 500 m away swings in its first frame.
            OptimizationConfig.OptimizeCitadelTraps.Value = false;
            Spawn<SwingingAxe>(0f, 0f, 500f);
            RunFrames(1);
            Assert.Equal(1, Object.FindObjectsByType<SwingingAxe>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Last().swings);
        }

        [Fact]
        public void DynamicBonesUpdateWithinDistanceAtThirtyHertzAtMost()
        {
            // Near is 30 m and far is 50 m from the camera at the origin; StartTests shows the
            // default DynamicBoneMaxDistance is 40.
            DynamicBone near = Spawn<DynamicBone>(0f, 0f, 30f), far = Spawn<DynamicBone>(0f, 0f, 50f);
            near.m_Root = near.transform;
            far.m_Root = far.transform;
            far.m_UpdateRate = 20f;
            SpawnMainCamera(0f, 0f, 0f);
            StartPlugin();
            RunFrames(1);

            Assert.Equal(1, near.boneUpdates);
            Assert.Equal(0, far.boneUpdates);
            // The near bone's rate of 60 is capped to 30, while the far bone's 20 is already below
            // the cap and kept.
            Assert.Equal(30f, near.m_UpdateRate);
            Assert.Equal(20f, far.m_UpdateRate);

            // Turning distance culling off lets the far bone update in the next frame.
            OptimizationConfig.CullDistantDynamicBones.Value = false;
            RunFrames(1);
            Assert.Equal(1, far.boneUpdates);
        }

        [Fact]
        public void FogChillsOnlyTheLocalCharacterBelowIt()
        {
            // The fog sits at height 20; the local character at 10 is below it and is later moved
            // to 30, above it.
            Fog fog = Spawn<Fog>(0f, 20f, 0f);
            StartPlugin();
            RunFrames(1, 0.1f); // no local character

            Character other = Spawn<Character>(0f, 0f, 0f), local = Spawn<Character>(0f, 10f, 0f);
            Character.localCharacter = local;
            CharacterAfflictions afflictions = local.refs.afflictions;
            RunFrames(1, 0.1f);
            // 0.05 is Fog.amount 0.5 times the 0.1 s frame.
            Assert.Equal(0.05f, afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Cold), 5);

            local.data.isSkeleton = true;
            RunFrames(1, 0.1f);
            // A skeleton takes injury instead of cold: 0.5 / 8 × 0.1 = 0.00625, while cold stays
            // at 0.05.
            Assert.Equal(0.5f / 8f * 0.1f, afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Injury), 5);

            local.transform.position = At(0f, 30f, 0f);
            RunFrames(1, 0.1f);
            // Above the fog neither status grows, the other character is never chilled, and the
            // fog's own MakePlayerCold never runs.
            Assert.Equal(0.05f, afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Cold), 5);
            Assert.Equal(0.5f / 8f * 0.1f, afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Injury), 5);
            Assert.Equal(0f, other.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Cold));
            Assert.Equal(0, fog.coldChecks);

            OptimizationConfig.OptimizeFogUpdates.Value = false;
            RunFrames(1);
            Assert.Equal(1, fog.coldChecks);
        }

        [Fact]
        public void MaterialsGetInstancingAtStartSceneLoadAndAfterSpawners()
        {
            // The early rock exists before start, the late one is reached only by the scene-load
            // pass, and the spawners' rocks only by their postfixes; all four renderers must end
            // with instancing on.
            MeshRenderer early = SpawnRock(5f);
            StartPlugin();
            Assert.True(early.sharedMaterial.enableInstancing);

            MeshRenderer late = SpawnRock(5f);
            SceneManager.LoadScene("Island");
            Assert.True(late.sharedMaterial.enableInstancing);

            Spawn<RockSpawner>(0f, 0f, 5f).Go();
            Spawn<DecorSpawner>(0f, 0f, 5f).ExecuteImmediately();
            MeshRenderer[] renderers = Object.FindObjectsByType<MeshRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            Assert.Equal(4, renderers.Count(r => r.sharedMaterial.enableInstancing));

            OptimizationConfig.EnableGPUInstancingBatching.Value = false;
            SceneManager.LoadScene("Island");
            Assert.False(SpawnRock(5f).sharedMaterial.enableInstancing);
        }

        [Fact]
        public void ScoutsFoundEachOtherOnlyWhenEveryPairIsWithinInFogSight()
        {
            StartPlugin();
            GloomVoiceConfuser confuser = Spawn<GloomVoiceConfuser>(0f, 0f, 0f);
            confuser.fogField = Spawn<StatusFieldGloom>(0f, 0f, 0f); // in-fog sight 20 m
            // The pairs are 15, 21 and 6 m apart, and 21 exceeds the 20 m in-fog sight. Once the
            // third scout moves to 19 m, the pairs are 15, 19 and 4 m, all within it.
            var scouts = new List<Character> { Spawn<Character>(0f, 0f, 0f), Spawn<Character>(0f, 0f, 15f), Spawn<Character>(0f, 0f, 21f) };

            Assert.False(confuser.AllScoutsFoundEachOther(scouts));
            scouts[2].transform.position = At(0f, 0f, 19f);
            Assert.True(confuser.AllScoutsFoundEachOther(scouts));
            Assert.Equal(0, confuser.scoutChecks);
        }

        [Fact]
        public void BestPerchIsUnseenNearIdealDistanceAndWithinReachOfLostScout()
        {
            StartPlugin();
            RavenPerch PerchAt(float x, float z) => Spawn<RavenPerch>(x, 0f, z);
            GloomVoiceConfuser confuser = Spawn<GloomVoiceConfuser>(0f, 0f, 0f); // ideal distance 30 m
            // The field, centred at z 100 with a radius of 50, spans z 50 to 150 along this line.
            confuser.fogField = Spawn<StatusFieldGloom>(0f, 0f, 100f); // sight threshold 40 m inside
            Character lost = Spawn<Character>(0f, 0f, 0f), seeker = Spawn<Character>(0f, 0f, 100f), dazed = Spawn<Character>(0f, 0f, 0f);
            dazed.data.fullyConscious = false;
            // seen is 30 m from the seeker at z 100, inside the 40 m threshold; leaving holds a
            // raven marked IsLeaving; tooFar is about 140.6 m from the lost scout; best and worse
            // lie 55 and 40 m from it; dazed stands with the lost scout but is not fully
            // conscious.
            RavenPerch seen = PerchAt(0f, 70f), leaving = PerchAt(0f, 131f), tooFar = PerchAt(13f, 140f), best = PerchAt(0f, 55f), worse = PerchAt(0f, 40f);
            leaving.PerchedRaven = Spawn<Raven>(0f, 0f, 131f);
            leaving.PerchedRaven.IsLeaving = true;
            confuser._validPerches = new[] { seen, leaving, tooFar, worse, best };

            // Only best is expected back, and the game's own perch search never runs.
            Assert.True(confuser.TryFindBestPerch(new List<Character> { lost, seeker, dazed }, lost, out RavenPerch chosen));
            Assert.Same(best, chosen);
            Assert.Equal(0, confuser.perchSearches);
        }

        [Fact]
        public void GloomSightEndsAtThresholdInsideFieldAndThreeHundredMetresOutside()
        {
            StartPlugin();
            StatusFieldGloom field = Spawn<StatusFieldGloom>(0f, 0f, 0f); // radius 50 m, threshold 40 m
            Character seeker = Spawn<Character>(0f, 0f, 0f);
            // Inside the field the seeker sees up to the 40 m threshold: 39 m is seen, 41 m is
            // not.
            Assert.True(field.CharacterCanSeePoint(seeker, At(0f, 0f, 39f)));
            Assert.False(field.CharacterCanSeePoint(seeker, At(0f, 0f, 41f)));

            // At z 100 the seeker is outside the 50 m radius, where the limit is 300 m: 299 m is
            // seen, 301 m is not.
            seeker.transform.position = At(0f, 0f, 100f);
            Assert.True(field.CharacterCanSeePoint(seeker, At(0f, 0f, 399f)));
            Assert.False(field.CharacterCanSeePoint(seeker, At(0f, 0f, 401f)));
            // Passing out or death blocks even a point 1 m away.
            seeker.data.fullyPassedOut = true;
            Assert.False(field.CharacterCanSeePoint(seeker, At(0f, 0f, 101f)));
            seeker.data.fullyPassedOut = false;
            seeker.data.dead = true;
            Assert.False(field.CharacterCanSeePoint(seeker, At(0f, 0f, 101f)));
            Assert.Equal(2, field.sightChecks);
        }

        [Fact]
        public void GrassChunksDrawOnlyNextToCameraAndInView()
        {
            StartPlugin();
            SpawnMainCamera(8f, 8f, 8f); // in chunk (0,0,0), looking along +z
            RunFrames(1);
            // The counter is read after a frame, so the assertions below measure only the calls
            // that follow.
            int checks = GrassChunking.chunkChecks;
            var cameraChunk = new int3(0, 0, 0);

            // With 16 m chunks the camera is in chunk (0, 0, 0). Chunk z 2 is not next to it and
            // chunk z -1 is behind it; chunk z 1 is both next to it and ahead.
            Assert.False(GrassChunking.ShouldDrawChunk(cameraChunk, new int3(0, 0, 2)));
            Assert.False(GrassChunking.ShouldDrawChunk(cameraChunk, new int3(0, 0, -1)));
            Assert.True(GrassChunking.ShouldDrawChunk(cameraChunk, new int3(0, 0, 1)));
            Assert.Equal(checks, GrassChunking.chunkChecks);

            OptimizationConfig.OptimizeGrassFrustumCulling.Value = false;
            GrassChunking.ShouldDrawChunk(cameraChunk, new int3(0, 0, 2));
            Assert.Equal(checks + 1, GrassChunking.chunkChecks);
        }

        [Fact]
        public void MirrorReflectsOnlyForGameCameraInFrontWithItInView()
        {
            StartPlugin();
            MirrorReflection mirror = Spawn<MirrorReflection>(0f, 0f, 10f);
            // The mirror's up points to -z, back toward the camera at the origin, so the camera
            // starts in front of it.
            mirror.transform.up = At(0f, 0f, -1f);
            MeshRenderer glass = mirror.gameObject.AddComponent<MeshRenderer>();
            Camera camera = Spawn<Camera>(0f, 0f, 0f);
            Camera.current = camera;
            mirror.OnWillRenderObject(); // no material

            glass.sharedMaterial = new Material();
            Camera.current = null;
            // With no current camera there is no reflection either; of these three calls, only the
            // last, with a material and a camera, counts.
            mirror.OnWillRenderObject();
            Camera.current = camera;
            mirror.OnWillRenderObject();
            Assert.Equal(1, mirror.reflections);

            glass.enabled = false;
            mirror.OnWillRenderObject();
            glass.enabled = true;
            camera.transform.forward = At(1f, 0f, 0f); // mirror out of view
            mirror.OnWillRenderObject();
            camera.transform.position = At(0f, 0f, 20f); // behind the mirror
            camera.transform.forward = At(0f, 0f, -1f);
            mirror.OnWillRenderObject();
            Assert.Equal(1, mirror.reflections);

            OptimizationConfig.OptimizeMirrorRenders.Value = false;
            mirror.OnWillRenderObject();
            Assert.Equal(2, mirror.reflections);
        }

        [Fact]
        public void LightVolumeSampleIsReusedOnlyNearbyWithinFiftyMilliseconds()
        {
            StartPlugin();
            LightVolume volume = Spawn<LightVolume>(0f, 0f, 0f);
            RunFrames(1, 1f);

            float first = volume.SamplePositionAlpha(At(0f, 50f, 0f), false);
            // 50.2 m is 0.2 m from the cached sample and in the same frame, so the cached 0.5
            // comes back without a new sample.
            Assert.Equal(first, volume.SamplePositionAlpha(At(0f, 50.2f, 0f), false));
            Assert.Equal(1, volume.samples);
            // A point 1 m away is too far to reuse, so a fresh sample gives Clamp01(51 / 100) =
            // 0.51.
            Assert.Equal(0.51f, volume.SamplePositionAlpha(At(0f, 51f, 0f), false));
            RunFrames(1, 0.06f);
            // The same point 60 ms later is past the 50 ms window, so it is sampled again, for the
            // third time.
            Assert.Equal(0.51f, volume.SamplePositionAlpha(At(0f, 51f, 0f), false));
            Assert.Equal(3, volume.samples);

            OptimizationConfig.OptimizeVoiceObscurance.Value = false;
            volume.SamplePositionAlpha(At(0f, 51f, 0f), false);
            Assert.Equal(4, volume.samples);
        }

        [Fact]
        public void ActiveHbaoIsLoweredAfterPostHandlerUpdate()
        {
            StartPlugin();
            HBAO PostHandlerWith(HBAO hbao)
            {
                PostHandler handler = Spawn<PostHandler>(0f, 0f, 0f);
                handler.AOSetting = new AOSetting();
                handler.volume = Spawn<Volume>(0f, 0f, 0f);
                handler.volume.sharedProfile = new VolumeProfile { components = { hbao } };
                return hbao;
            }
            // The second component has active set to false; only the active one is expected to
            // change.
            HBAO active = PostHandlerWith(new HBAO()), inactive = PostHandlerWith(new HBAO { active = false });
            RunFrames(1);

            // After one frame the active component is expected at max distance 40, falloff 10,
            // half resolution and low quality, while the inactive one keeps 150, 50, Full and
            // Medium.
            Assert.Equal((40f, 10f, HBAO.Resolution.Half, HBAO.Quality.Low), (active.maxDistance, active.distanceFalloff, active.resolution, active.quality));
            Assert.Equal((150f, 50f, HBAO.Resolution.Full, HBAO.Quality.Medium), (inactive.maxDistance, inactive.distanceFalloff, inactive.resolution, inactive.quality));
        }
    }
}
