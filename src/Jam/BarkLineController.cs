using System.Collections;
using UnityEngine;

namespace Jam
{
    /// <summary>
    /// The bark effect: its particle system plays for a short time, restarting if the dog barks again.
    /// </summary>
    public class BarkLineController : MonoBehaviour
    {
        public ParticleSystem barkLines;

        [Tooltip("How long the lines show, in seconds")]
        public float showTime = 0.5f;

        private Coroutine showing;

        public void Show()
        {
            if (barkLines == null)
            {
                return;
            }

            if (showing != null)
            {
                StopCoroutine(showing);
            }
            showing = StartCoroutine(ShowForAWhile());
        }

        private IEnumerator ShowForAWhile()
        {
            barkLines.Play();
            yield return new WaitForSeconds(showTime);
            barkLines.Stop();
            showing = null;
        }
    }
}
