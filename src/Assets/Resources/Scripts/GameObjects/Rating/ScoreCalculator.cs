using System;

namespace Assets.Resources.Scripts.GameObjects.Rating
{
    /// <summary>
    /// Score of a passed quest: the maximum, 100 per point of difficulty, is given for a pass at the
    /// first attempt, and each further attempt takes a tenth of it away, down to a tenth at 10 or
    /// more attempts.
    /// </summary>
    public static class ScoreCalculator
    {
        public static int getMaxScore(int difficulty)
        {
            return difficulty * 100;
        }

        public static int getScore(int attempts, int difficulty)
        {
            var counted = Math.Min(Math.Max(attempts, 1), 10);
            return getMaxScore(difficulty) * (11 - counted) / 10;
        }
    }
}
