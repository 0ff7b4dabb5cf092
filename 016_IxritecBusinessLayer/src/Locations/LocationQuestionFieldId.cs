/*
 * Defines twelve field-id strings for location questions: four decimal slots, four number slots
 * and four one-from-many slots, each constant equal to its own name.
 */
namespace Ixritec.BusinessLayer.Locations
{
    internal class LocationQuestionFieldId
    {
        internal const string DecimalNumber1 = "DecimalNumber1";
        internal const string DecimalNumber2 = "DecimalNumber2";
        internal const string DecimalNumber3 = "DecimalNumber3";
        internal const string DecimalNumber4 = "DecimalNumber4";
        internal const string Number1 = "Number1";
        internal const string Number2 = "Number2";
        internal const string Number3 = "Number3";
        internal const string Number4 = "Number4";
        internal const string OneFromMany1 = "OneFromMany1";
        internal const string OneFromMany2 = "OneFromMany2";
        internal const string OneFromMany3 = "OneFromMany3";
        internal const string OneFromMany4 = "OneFromMany4";
    }
}
