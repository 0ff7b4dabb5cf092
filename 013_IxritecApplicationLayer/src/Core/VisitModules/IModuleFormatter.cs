/*
 * Supplies display names and icon paths for module types, and a module name for a game.
 */
using Ixritec.ApplicationLayer.Gamification;

namespace Ixritec.ApplicationLayer.Core.VisitModules
{
    public interface IModuleFormatter
    {
        string GetName(ModuleType moduleType);
        string GetIconPath(ModuleType moduleType);
        string GetGameModuleName(Game game);
    }
}
