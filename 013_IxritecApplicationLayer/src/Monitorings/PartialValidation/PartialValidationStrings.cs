/*
 * Groups fourteen typed partial-validation strings into one object. Each string is supplied once
 * through the constructor and can then only be read. Every parameter has its own wrapper type, so
 * two strings passed in the wrong positions fail at compile time instead of being swapped
 * silently.
 */
namespace Ixritec.ApplicationLayer.Monitorings.PartialValidation
{
    public class PartialValidationStrings
    {
        /// <summary>
        /// The constructor takes one argument for each wrapper kind. It does not check for null, so
        /// a null argument is stored as given and shows up later as a null property.
        /// </summary>
        public PartialValidationStrings(
            PartialValidationAnswerString answerString,
            PartialValidationEqualsString equalsString,
            PartialValidationNotEqualsString notEqualsString,
            PartialValidationContainsString containsString,
            PartialValidationGreaterThanString greaterThanString,
            PartialValidationGreaterThanOrEqualString greaterThanOrEqualString,
            PartialValidationLessThanString lessThanString,
            PartialValidationLessThanOrEqualString lessThanOrEqualString,
            PartialValidationBetweenString betweenString,
            PartialValidationFalseString falseString,
            PartialValidationTrueString trueString,
            PartialValidationAndString andString,
            PartialValidationEmptyString emptyString,
            PartialValidationNotEmptyString notEmptyString)
        {
            // These are plain assignments in the same order as the parameters. No copying or
            // validation happens, so each property refers to the exact wrapper object the caller
            // passed in.
            AnswerString = answerString;
            EqualsString = equalsString;
            NotEqualsString = notEqualsString;
            ContainsString = containsString;
            GreaterThanString = greaterThanString;
            GreaterThanOrEqualString = greaterThanOrEqualString;
            LessThanString = lessThanString;
            LessThanOrEqualString = lessThanOrEqualString;
            BetweenString = betweenString;
            FalseString = falseString;
            TrueString = trueString;
            AndString = andString;
            EmptyString = emptyString;
            NotEmptyString = notEmptyString;
        }

        /// <summary>
        /// Every property has a private setter. Only code inside this class can change them, and
        /// the constructor is the only place that does, so the set is fixed once it is built.
        /// </summary>
        public PartialValidationAnswerString AnswerString { get; private set; }
        public PartialValidationEqualsString EqualsString { get; private set; }
        public PartialValidationNotEqualsString NotEqualsString { get; private set; }
        public PartialValidationContainsString ContainsString { get; private set; }
        public PartialValidationGreaterThanString GreaterThanString { get; private set; }
        public PartialValidationGreaterThanOrEqualString GreaterThanOrEqualString { get; private set; }
        public PartialValidationLessThanString LessThanString { get; private set; }
        public PartialValidationLessThanOrEqualString LessThanOrEqualString { get; private set; }
        public PartialValidationBetweenString BetweenString { get; private set; }
        public PartialValidationFalseString FalseString { get; private set; }
        public PartialValidationTrueString TrueString { get; private set; }
        public PartialValidationAndString AndString { get; private set; }
        public PartialValidationEmptyString EmptyString { get; private set; }
        public PartialValidationNotEmptyString NotEmptyString { get; private set; }
    }
}
