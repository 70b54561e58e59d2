// Stand-in for the HBAO asset's URP volume component: keeps what its setters set.
using UnityEngine.Rendering;

namespace HorizonBasedAmbientOcclusion.Universal
{
    public class HBAO : VolumeComponent
    {
        public enum Resolution { Full, Half }
        public enum Quality { Low, Medium, High }

        public float maxDistance = 150f;
        public float distanceFalloff = 50f;
        public Resolution resolution = Resolution.Full;
        public Quality quality = Quality.Medium;

        public void SetAoMaxDistance(float value) => maxDistance = value;
        public void SetAoDistanceFalloff(float value) => distanceFalloff = value;
        public void SetResolution(Resolution value) => resolution = value;
        public void SetQuality(Quality value) => quality = value;
    }
}
