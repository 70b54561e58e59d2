// The host's part, as PEAK and BepInEx play it: a small scene of stand-in game objects, the plugin loaded
// the way BepInEx's chainloader loads it, a few frames, and what the optimizations changed.
using System;
using HarmonyLib;
using PeakOptimizer;
using UnityEngine;

// Each helper object gets its own GameObject named after the component type, at x 0 and the given
// height and depth. The stub's AddComponent runs the component's Awake before returning.
T Spawn<T>(float z, float y = 0f) where T : Component, new()
{
    var gameObject = new GameObject(typeof(T).Name);
    gameObject.transform.position = new Vector3(0f, y, z);
    return gameObject.AddComponent<T>();
}

// A rock gets a new material of its own, whose enableInstancing starts false, so the printout
// shows whether the plugin turned it on.
MeshRenderer Rock(float z)
{
    MeshRenderer rock = Spawn<MeshRenderer>(z);
    rock.sharedMaterial = new Material();
    return rock;
}

// The camera sits at the origin facing +z, which is the stub Transform's default forward, so the
// objects spawned at 10, 20, 200 and 300 m lie straight ahead.
Spawn<Camera>(0f).gameObject.AddComponent<MainCamera>();
Fog fog = Spawn<Fog>(0f, 20f);
Character.localCharacter = Spawn<Character>(10f);
SwingingAxe nearAxe = Spawn<SwingingAxe>(20f), farAxe = Spawn<SwingingAxe>(200f);
MeshRenderer nearRock = Rock(10f), farRock = Rock(300f);
Terrain terrain = Spawn<Terrain>(0f);

// The plugin is added after the scene is built, so those objects already exist when its Awake
// runs.
Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
// Thirty frames of 1/60 s advance Time.time by 0.5 s.
for (int frame = 0; frame < 30; frame++)
{
    Time.RunFrame(1f / 60f);
}

Console.WriteLine($"Near rock: instancing {nearRock.sharedMaterial.enableInstancing}, shadows {nearRock.shadowCastingMode}, shown {nearRock.enabled}");
Console.WriteLine($"Rock 300 m away: shown {farRock.enabled}");
Console.WriteLine($"Axe swings in 30 frames: near {nearAxe.swings}, 200 m away {farAxe.swings}");
Console.WriteLine($"Cold gained by the local character under the fog: {Character.localCharacter.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Cold):0.000} (game's own fog pass ran {fog.coldChecks} times)");
Console.WriteLine($"Terrain: heightmap pixel error {terrain.heightmapPixelError}, instanced {terrain.drawInstanced}");

UnityEngine.Object.Destroy(plugin.gameObject);
// Destroying the manager marks each of its components destroyed and sends each OnDestroy; Harmony
// is then asked whether any patch under the plugin's GUID remains.
Console.WriteLine($"Plugin destroyed; game still patched: {Harmony.HasAnyPatches(Plugin.PluginGuid)}");
