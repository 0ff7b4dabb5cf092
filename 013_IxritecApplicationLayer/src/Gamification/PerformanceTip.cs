/*
 * Pairs a game with one of its quests. Only code inside this assembly can create it.
 */
namespace Ixritec.ApplicationLayer.Gamification
{
    public class PerformanceTip
    {
        public Game Game { get; }
        public Quest Quest { get; }

        internal PerformanceTip(Game game, Quest quest)
        {
            Game = game;
            Quest = quest;
        }
    }
}
