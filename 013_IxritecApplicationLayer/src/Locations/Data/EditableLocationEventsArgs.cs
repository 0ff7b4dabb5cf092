/*
 * Event arguments that carry one EditableLocation, fixed at construction, to handlers of location
 * events.
 */
using System;

namespace Ixritec.ApplicationLayer.Locations.Data
{
    internal class EditableLocationEventsArgs : EventArgs
    {
        private readonly EditableLocation _editableLocation;

        internal EditableLocationEventsArgs(EditableLocation editableLocation)
        {
            _editableLocation = editableLocation;
        }

        internal EditableLocation EditableLocation => _editableLocation;
    }
}
