/*
 * Wraps a Game as a visit module of type Game that is available outside activities. Its name comes
 * from the formatter, and its identifier is built from the game's name and id.
 */
using Ixritec.ApplicationLayer.Core.VisitModules;

namespace Ixritec.ApplicationLayer.Gamification
{
    public class GameModule : Module
    {
        #region Constructor

        internal GameModule(Game game, IModuleFormatter formatter)
            : base(ModuleType.Game, formatter.GetGameModuleName(game), string.Empty, GetGameModuleIdentifier(game), ModuleTimeAvailability.OutsideOfActivity,
                  0)
        {
            Game = game;
        }

        #endregion

        #region Public properties
        public Game Game { get; }
        #endregion

        #region Private methods
        private static string GetGameModuleIdentifier(Game game)
        {
            // Example: a game named Sales with id 7 gives Game_Sales_7.
            return $"Game_{game.Name}_{game.Id}";
        }
        #endregion
    }
}
