using System;
using UnityEngine;

namespace Solvador
{
    /// <summary>
    /// The player's stamina and the current difficulty's speeds and stamina rates.
    /// </summary>
    public class GameData_SO : ScriptableObject
    {
        [Serializable]
        public class Difficulty
        {
            public float MoveSpeed = 2f;
            public float SprintSpeed = 5.335f;

            [Tooltip("Seconds between stamina refill steps")]
            public float staminaRegenerationInterval = 0.1f;

            [Tooltip("Stamina drained per second of sprint")]
            public float staminaDrainPerSecond = 25f;

            [Tooltip("Stamina added per refill step")]
            public float staminaRefillAmount = 1f;
        }

        public float maxStamina = 100f;
        public float Stamina = 100f;
        public Difficulty currentDifficulty = new Difficulty();

        /// <summary>
        /// Called every frame of sprint: drains this frame's share of the per-second amount.
        /// </summary>
        public void DrainStamina()
        {
            Stamina = Mathf.Clamp(Stamina - currentDifficulty.staminaDrainPerSecond * Time.deltaTime, 0f, maxStamina);
        }

        /// <summary>
        /// One refill step.
        /// </summary>
        public void RefreshStamina()
        {
            Stamina = Mathf.Clamp(Stamina + currentDifficulty.staminaRefillAmount, 0f, maxStamina);
        }
    }
}
