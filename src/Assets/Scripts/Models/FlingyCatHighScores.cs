/*
 * Serializable data holder for one score entry: counters, a total, two player strings and a
 * session identifier.
 */
using System;

namespace Assets.Scripts.Models
{
    [Serializable]
    public class FlingyCatHighScores
    {
        public int ID;
        public int LevelsCompleted;
        public int NumLivesAtEnd;
        public int NumCoins;
        public int BottlesBusted;
        public int CratesBusted;
        public int TotalScore;
        public string PlayerName;
        public string PlayerComments;
        public string sessionId;
    }
}
