using UnityEngine;

namespace Jam
{
    /// <summary>
    /// Adds up pickups into a running combo that ends when no pickup comes within the window.
    /// </summary>
    public class ComboManager : MonoBehaviour
    {
        public static ComboManager Instance { get; private set; }

        [SerializeField] private float comboWindow = 2f;

        /// <summary>
        /// The values picked up since the combo began; 0 when no combo is running.
        /// </summary>
        public int Combo { get; private set; }

        private float _timeLeft;

        private void Awake()
        {
            Instance = this;
        }

        public void AddToCombo(int value)
        {
            Combo += value;
            _timeLeft = comboWindow;
        }

        private void Update()
        {
            if (Combo == 0) return;
            _timeLeft -= Time.deltaTime;
            if (_timeLeft <= 0f)
            {
                Combo = 0;
            }
        }
    }
}
