using UnityEngine;

namespace Jam
{
    /// <summary>
    /// The dog's actions that its controller triggers. Secondary shows the bark through the
    /// BarkLineController beside it.
    /// </summary>
    public class Player : MonoBehaviour
    {
        private BarkLineController barkLines;

        private void Awake()
        {
            barkLines = GetComponent<BarkLineController>();
        }

        public void Secondary()
        {
            if (barkLines != null)
            {
                barkLines.Show();
            }
        }
    }
}
