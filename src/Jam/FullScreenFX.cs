/*
 * Moves one float property of the material toward zero or maxIntensity at a fixed rate. RampTo
 * stops any ramp still running before it starts Ramp, so only one coroutine writes the value at a
 * time. Ramp starts from the material's current value, so a reversal mid-fade continues from
 * there.
 */
using System.Collections;
using UnityEngine;

namespace Jam
{
    /// <summary>
    /// The sprint's full-screen effect: RampUp and RampDown move the material's intensity to its
    /// maximum or to zero over rampTime.
    /// </summary>
    public class FullScreenFX : MonoBehaviour
    {
        public Material material;
        public string intensityProperty = "_Intensity";
        public float maxIntensity = 1f;
        public float rampTime = 0.25f;

        private Coroutine ramp;

        public void RampUp()
        {
            RampTo(maxIntensity);
        }

        public void RampDown()
        {
            RampTo(0f);
        }

        private void RampTo(float target)
        {
            if (material == null)
            {
                return;
            }

            if (ramp != null)
            {
                StopCoroutine(ramp);
            }
            ramp = StartCoroutine(Ramp(target));
        }

        private IEnumerator Ramp(float target)
        {
            // Units per second that cross 0 to maxIntensity in rampTime, e.g. 1 / 0.25 = 4; the
            // floor keeps a zero rampTime from dividing by zero.
            float step = maxIntensity / Mathf.Max(0.0001f, rampTime);
            float value = material.GetFloat(intensityProperty);
            while (value != target)
            {
                value = Mathf.MoveTowards(value, target, step * Time.deltaTime);
                material.SetFloat(intensityProperty, value);
                yield return null;
            }
            ramp = null;
        }
    }
}
