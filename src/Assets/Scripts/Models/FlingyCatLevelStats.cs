/*
 * Serializable per-level record; the nullable end fields stay null until assigned, unlike the
 * start fields.
 */
using System;

namespace Assets.Scripts.Models
{
    [Serializable]
    public class FlingyCatLevelStats
    {
        public int ID;
        public string levelName;
        public DateTime startTime;
        public DateTime? endTime;
        public int startLives;
        public int? endLives;
        public int startCoins;
        public int? endCoins;
        public string sessionId;

    }
}
