/*
 * Holds a level's number, its threshold and whether it is the current level. Values are fixed once
 * internal code constructs it.
 */
namespace Ixritec.ApplicationLayer.Gamification
{
    public class Level
    {
        internal Level(int number, int treshold, bool isCurrent)
        {
            LevelNumber = number;
            Threshold = treshold;
            IsCurrent = isCurrent;
        }

        public int LevelNumber { get; }

        public int Threshold { get; }

        public bool IsCurrent{ get; }
    }
}
