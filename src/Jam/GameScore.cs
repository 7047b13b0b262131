using System;
using UnityEngine;

namespace Jam
{
    /// <summary>
    /// The score of one game, shared by the level that fills it and the game-over panel that submits
    /// it. Score is the ranked value: the points.
    /// </summary>
    public class GameScore : ScriptableObject
    {
        public int points;
        public TimeSpan time;

        public int Score => points;
    }
}
