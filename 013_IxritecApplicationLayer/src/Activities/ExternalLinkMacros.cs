/*
 * Holds two public static placeholder strings, one for a customer real id and one for a user real
 * id.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    internal class ExternalLinkMacros
    {
        public static string CustomerRealIdMacro = "%%CustomerRealId%%";
        public static string UserRealIdMacro = "%%UserRealId%%";
    }
}
