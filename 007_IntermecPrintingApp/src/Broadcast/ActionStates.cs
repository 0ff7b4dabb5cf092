/*
 * Result states for print broadcasts. PrintBroadcastAction sends them by name, not by number.
 */
namespace IntermecPrintingApp.Broadcast;

public enum ActionStates
{
    state_success = 0,
    state_error_flexcel = 1,
    state_error_printer = 2,
    state_error_missing_parameter = 3,
    state_error_other = 4
}
