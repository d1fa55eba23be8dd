// Plain stand-in for the camera-shake asset the game uses (the asset is not part of this
// project): ShakeOnce shakes the transform the shaker sits on, fading in, then out, and puts it
// back at rest when every shake has faded.
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShaker : MonoBehaviour
    {
        public static CameraShaker Instance;

        readonly List<float[]> shakes = new List<float[]>();
        Vector3 restPosition;

        void Awake()
        {
            Instance = this;
        }

        public void ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            if (shakes.Count == 0)
            {
                restPosition = transform.localPosition;
            }
            shakes.Add(new[] { magnitude, roughness, fadeInTime, fadeOutTime, Time.time });
        }

        void Update()
        {
            if (shakes.Count == 0)
            {
                return;
            }
            Vector3 offset = Vector3.zero;
            foreach (float[] shake in shakes.ToArray())
            {
                float age = Time.time - shake[4];
                float strength = age < shake[2] ? age / shake[2] : 1 - (age - shake[2]) / shake[3];
                if (age >= shake[2] && strength <= 0)
                {
                    shakes.Remove(shake);
                    continue;
                }
                float phase = age * shake[1];
                offset += new Vector3(Mathf.Sin(phase * 7.3f), Mathf.Sin(phase * 5.1f + 1), 0) * shake[0] * strength;
            }
            transform.localPosition = restPosition + offset;
        }
    }
}
