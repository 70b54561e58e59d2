// Stand-in for PEAK's own classes (Assembly-CSharp), written from the plugin's patches: the same method,
// parameter and field names, plain bodies. A method that a patch may skip counts its runs, so a run can tell.
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

public enum BodypartType { Torso, Head }

public class Bodypart
{
    public Rigidbody Rig;
}

public class CharacterRagdoll
{
    public Dictionary<BodypartType, Bodypart> partDict = new Dictionary<BodypartType, Bodypart>();
}

public class CharacterData
{
    public bool isSkeleton, dead, fullyPassedOut, fullyConscious = true;
}

public class ItemSlot { }

public class Player
{
    public ItemSlot[] itemSlots;
}

public class CharacterAfflictions
{
    public enum STATUSTYPE { Injury, Cold }

    private readonly Dictionary<STATUSTYPE, float> currentStatuses = new Dictionary<STATUSTYPE, float>();

    public void AddStatus(STATUSTYPE statusType, float amount, bool fromRPC, bool playEffects, bool notify)
    {
        currentStatuses[statusType] = GetCurrentStatus(statusType) + amount;
    }

    public float GetCurrentStatus(STATUSTYPE statusType) => currentStatuses.TryGetValue(statusType, out float value) ? value : 0f;
}

public class Character : MonoBehaviour
{
    public static List<Character> AllCharacters = new List<Character>();
    public static Character localCharacter;

    public bool isBot;
    public CharacterRefs refs = new CharacterRefs();
    public CharacterData data = new CharacterData();
    public Player player;

    public Vector3 Center => transform.position;

    private void Awake() => AllCharacters.Add(this);
    private void OnDestroy() => AllCharacters.Remove(this);

    public class CharacterRefs
    {
        public CharacterRagdoll ragdoll = new CharacterRagdoll();
        public CharacterAfflictions afflictions = new CharacterAfflictions();
    }
}

public class CharacterItems : MonoBehaviour
{
    private Character character;
    public int pocketUpdates;

    private void Awake() => character = GetComponent<Character>();
    private void Update() => UpdatePocketBehaviors();
    private void UpdatePocketBehaviors() => pocketUpdates++;
}

public class Bot : MonoBehaviour
{
    public Vector3 lookDirection = new Vector3(0f, 0f, 1f);
    public int headSearches;

    public Vector3 Center => transform.position;

    public Rigidbody LookForPlayerHead(Vector3 searcherHeadPos, float maxRange, float maxAngle)
    {
        headSearches++;
        return null;
    }
}

public static class HelperFunctions
{
    public enum LayerType { AllPhysical, TerrainMap }

    // The first collider whose bounds the segment from-to crosses.
    public static RaycastHit LineCheck(Vector3 from, Vector3 to, LayerType layerType, float radius, QueryTriggerInteraction triggerInteraction)
    {
        var ray = new Ray(from, to - from);
        float length = Vector3.Distance(from, to);
        foreach (Collider collider in Object.FindObjectsByType<Collider>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            if (collider.bounds.IntersectRay(ray, out float distance) && distance <= length)
            {
                return new RaycastHit { transform = collider.transform };
            }
        }
        return default(RaycastHit);
    }
}

public class MainCamera : MonoBehaviour
{
    public static MainCamera instance;

    private void Awake() => instance = this;
}

public class SwingingAxe : MonoBehaviour
{
    public int swings;

    private void Update() => swings++;
}

public class DynamicBone : MonoBehaviour
{
    public Transform m_Root;
    public float m_UpdateRate = 60f;
    public int boneUpdates;

    private void LateUpdate() => UpdateDynamicBones(Time.deltaTime);
    private void UpdateDynamicBones(float t) => boneUpdates++;
}

public class Fog : MonoBehaviour
{
    public float amount = 0.5f;
    public int coldChecks;

    private void Update() => MakePlayerCold();
    private void MakePlayerCold() => coldChecks++;
}

public class RockSpawner : MonoBehaviour
{
    public void Go() => Spawn(transform.position);

    // One small rock with a material of its own.
    internal static void Spawn(Vector3 position)
    {
        MeshRenderer rock = new GameObject("Rock").AddComponent<MeshRenderer>();
        rock.sharedMaterial = new Material();
        rock.transform.position = position;
    }
}

public class DecorSpawner : MonoBehaviour
{
    public void ExecuteImmediately() => RockSpawner.Spawn(transform.position);
}

public class GrassChunking
{
    public const float CHUNK_SIZE = 16f;
    public static int chunkChecks;

    public static bool ShouldDrawChunk(int3 cameraChunk, int3 renderChunk)
    {
        chunkChecks++;
        return true;
    }
}

public class GrassRenderer : MonoBehaviour { }

public class MirrorReflection : MonoBehaviour
{
    public int reflections;

    public void OnWillRenderObject() => reflections++;
}

public class LightVolume : MonoBehaviour
{
    public int samples;

    // No baked light here: the alpha rises with height.
    public float SamplePositionAlpha(Vector3 worldPos, bool clampToVolume)
    {
        samples++;
        return Mathf.Clamp01(worldPos.y / 100f);
    }
}

public class AOSetting { }

public class PostHandler : MonoBehaviour
{
    public Volume volume;
    public AOSetting AOSetting;

    private void LateUpdate() { }
}

namespace Peak
{
    public class Raven : MonoBehaviour
    {
        public bool IsLeaving;
    }

    public class RavenPerch : MonoBehaviour
    {
        public bool CanSpawnVoiceStealRavens = true;
        public Raven PerchedRaven;

        public bool IsOccupied => PerchedRaven != null;
    }
}

namespace Peak.Island
{
    public class StatusFieldGloom : MonoBehaviour
    {
        public float radius = 50f;
        public float InFogSightDistance = 20f;
        public float sightDistanceThreshold = 40f;
        public int sightChecks;

        public bool PointInField(Vector3 point) => (point - transform.position).sqrMagnitude <= radius * radius;

        public bool CharacterCanSeePoint(Character seeker, Vector3 target)
        {
            sightChecks++;
            return true;
        }
    }

    public class GloomVoiceConfuser : MonoBehaviour
    {
        public StatusFieldGloom fogField;
        public Peak.RavenPerch[] _validPerches;
        public float idealPerchDistance = 30f;
        public int scoutChecks, perchSearches;

        public bool AllScoutsFoundEachOther(List<Character> allScouts)
        {
            scoutChecks++;
            return true;
        }

        public bool TryFindBestPerch(List<Character> allScouts, Character lostScout, out Peak.RavenPerch bestPerch)
        {
            perchSearches++;
            bestPerch = null;
            return false;
        }
    }
}
