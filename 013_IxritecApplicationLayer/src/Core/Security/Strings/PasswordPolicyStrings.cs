/*
 * Holds eleven password-policy text objects, which are handed in once through the constructor and
 * read back through matching getter-only properties. By name they form two groups. The combined
 * templates join a specific-character rule with length and history rules, needing either both or
 * either. The single requirements cover a special character, a capital letter, a number, length,
 * and history in singular and plural form. The class neither chooses among them nor formats them;
 * both are left to whoever reads the properties.
 */
namespace Ixritec.ApplicationLayer.Core.Security.Strings
{
    public class PasswordPolicyStrings 
    {
        /// <summary>
        /// Templates whose names join the at-least-one-specific-character rule with length and
        /// history; the two differ in requiring both or either.
        /// </summary>
        private readonly AtLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate _atLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate;
        private readonly AtLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate _atLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate;
        /// <summary>
        /// Single rules start here; the three after this one each name one specific kind of
        /// character.
        /// </summary>
        private readonly AtLeastOneSpecificCharacterRequirement _atLeastOneSpecificCharacterRequirement;
        private readonly BothLengthAndHistoryRequirementsTemplate _bothLengthAndHistoryRequirementsTemplate;
        private readonly EitherLengthOrHistoryRequirementTemplate _eitherLengthOrHistoryRequirementTemplate;
        private readonly OneSpecialCharacterRequirement _oneSpecialCharacterRequirement;
        private readonly OneCapitalLetterRequirement _oneCapitalLetterRequirement;
        private readonly OneNumberRequirement _oneNumberRequirement;
        private readonly LengthRequirement _lengthRequirement;
        /// <summary>
        /// The singular and plural history forms are kept as separate objects, and the choice
        /// between them is left to the reader of the properties.
        /// </summary>
        private readonly HistorySingularRequirement _historySingularRequirement;
        private readonly HistoryPluralRequirement _historyPluralRequirement;


        /// <summary>
        /// Stores each argument without a check, so a null argument is kept and later returned by
        /// its property. Adding a requirement means adding a field, a parameter, an assignment and
        /// a property, placed alongside the others.
        /// </summary>
        public PasswordPolicyStrings(AtLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate atLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate, AtLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate atLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate, AtLeastOneSpecificCharacterRequirement atLeastOneSpecificCharacterRequirement, BothLengthAndHistoryRequirementsTemplate bothLengthAndHistoryRequirementsTemplate, EitherLengthOrHistoryRequirementTemplate eitherLengthOrHistoryRequirementTemplate, OneSpecialCharacterRequirement oneSpecialCharacterRequirement, OneCapitalLetterRequirement oneCapitalLetterRequirement, OneNumberRequirement oneNumberRequirement, LengthRequirement lengthRequirement, HistorySingularRequirement historySingularRequirement, HistoryPluralRequirement historyPluralRequirement)
        {
            _atLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate = atLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate;
            _atLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate = atLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate;
            _atLeastOneSpecificCharacterRequirement = atLeastOneSpecificCharacterRequirement;
            _bothLengthAndHistoryRequirementsTemplate = bothLengthAndHistoryRequirementsTemplate;
            _eitherLengthOrHistoryRequirementTemplate = eitherLengthOrHistoryRequirementTemplate;
            _oneSpecialCharacterRequirement = oneSpecialCharacterRequirement;
            _oneCapitalLetterRequirement = oneCapitalLetterRequirement;
            _oneNumberRequirement = oneNumberRequirement;
            _lengthRequirement = lengthRequirement;
            _historySingularRequirement = historySingularRequirement;
            _historyPluralRequirement = historyPluralRequirement;
        }

        /// <summary>
        /// Getter-only properties over readonly fields, so the references an instance holds never
        /// change after construction.
        /// </summary>
        public AtLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate AtLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate { get { return _atLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate; } }
        public AtLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate AtLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate { get { return _atLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate; } }
        public AtLeastOneSpecificCharacterRequirement AtLeastOneSpecificCharacterRequirement { get { return _atLeastOneSpecificCharacterRequirement; } }
        public BothLengthAndHistoryRequirementsTemplate BothLengthAndHistoryRequirementsTemplate { get { return _bothLengthAndHistoryRequirementsTemplate; } }
        public EitherLengthOrHistoryRequirementTemplate EitherLengthOrHistoryRequirementTemplate { get { return _eitherLengthOrHistoryRequirementTemplate; } }
        public OneSpecialCharacterRequirement OneSpecialCharacterRequirement { get { return _oneSpecialCharacterRequirement; } }
        public OneCapitalLetterRequirement OneCapitalLetterRequirement { get { return _oneCapitalLetterRequirement; } }
        public OneNumberRequirement OneNumberRequirement { get { return _oneNumberRequirement; } }
        public LengthRequirement LengthRequirement { get { return _lengthRequirement; } }
        public HistorySingularRequirement HistorySingularRequirement { get { return _historySingularRequirement; } }
        public HistoryPluralRequirement HistoryPluralRequirement { get { return _historyPluralRequirement; } }
    }
}
