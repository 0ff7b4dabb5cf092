/*
 * Increments a module's visit count, stored in application settings under its UniqueIdentifier,
 * and passes the new value to a callback so the cached Module can be updated.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.VisitModules
{
    public class VisitModuleCounter
    {
        private readonly IApplicationSettings _applicationSettings;
        private readonly Action<string, int> _updateAction;

        internal VisitModuleCounter(IApplicationSettings applicationSettings, Action<string, int> updateAction)
        {
            _applicationSettings = applicationSettings;
            _updateAction = updateAction;
        }

        public void IncrementModule(Module key)
        {
            // Game modules are never counted and never reported to the callback.
            if (key.Type == ModuleType.Game)
            {
                // we should not increment games
                return;
            }

            // Example: a stored "4" becomes 5 and is written back as "5". A null setting converts
            // to 0, giving 1, while non-numeric text throws FormatException.
            int value = Convert.ToInt32(_applicationSettings.GetSettingAsString(key.UniqueIdentifier)) + 1;
            _applicationSettings.SetSettingAsString(key.UniqueIdentifier, value.ToString());
            _updateAction.Invoke(key.UniqueIdentifier, value);
        }
    }
}
