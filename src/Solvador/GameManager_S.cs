using System;
using Jam;
using UnityEngine;

namespace Solvador
{
    /// <summary>
    /// The level's manager: holds the game data and the sprint effect, and fills the game's score
    /// with the points picked up and the time played.
    /// </summary>
    public class GameManager_S : MonoBehaviour
    {
        public static GameManager_S Instance { get; private set; }

        public GameData_SO gameData;
        public FullScreenFX fullScreenFX;
        public GameScore score;

        private void Awake()
        {
            Instance = this;
            // A new level is a new game.
            score.points = 0;
            score.time = TimeSpan.Zero;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            score.time += TimeSpan.FromSeconds(Time.deltaTime);
        }

        public void AddScore(int value, bool isSpecial)
        {
            score.points += value;
        }
    }
}
