/*
 * Holds the password policy read from a configuration document and renders it as a localized
 * requirements text. FromXmlString is the only way to build an instance, and it requires all seven
 * setting elements. ToTranslatedString uses every setting except PasswordValidityInDays. Unlike
 * the message for a rejected change, it always states both the length rule and the history rule
 * when the policy is active.
 */
using System.IO;
using System.Xml.Linq;

namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    internal class PasswordPolicySettings
    {
        /// <summary>
        /// Private, so every instance comes from one document parsed by FromXmlString.
        /// </summary>
        private PasswordPolicySettings(bool isActive,
                                       int passwordValidityInDays,
                                       int numberOfPreviousPasswordsThatHaveToBeDifferentThanNew,
                                       int passwordMinLength,
                                       bool passwordHasToHaveMixedCaseOfLetters,
                                       bool passwordHasToContainAtLeastOneNumber,
                                       bool passwordHasToContainAtLeastOneSpecialCharacter)
        {
            IsActive = isActive;
            PasswordValidityInDays = passwordValidityInDays;
            NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew = numberOfPreviousPasswordsThatHaveToBeDifferentThanNew;
            PasswordMinLength = passwordMinLength;
            PasswordHasToHaveMixedCaseOfLetters = passwordHasToHaveMixedCaseOfLetters;
            PasswordHasToContainAtLeastOneNumber = passwordHasToContainAtLeastOneNumber;
            PasswordHasToContainAtLeastOneSpecialCharacter = passwordHasToContainAtLeastOneSpecialCharacter;
        }

        internal bool IsActive { get; private set; }

        internal int PasswordValidityInDays { get; private set; }

        internal int NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew { get; private set; }

        internal int PasswordMinLength { get; private set; }

        internal bool PasswordHasToHaveMixedCaseOfLetters { get; private set; }

        internal bool PasswordHasToContainAtLeastOneNumber { get; private set; }

        internal bool PasswordHasToContainAtLeastOneSpecialCharacter { get; private set; }

        /// <summary>
        /// Returns an empty string when IsActive is false; otherwise it fills one of two templates.
        /// When at least one character class is required, the first template gets the comma-joined
        /// list in {0}, the length text in {1} and the history text in {2}. When none is required,
        /// the second template gets the length text in {0} and the history text in {1}.
        /// </summary>
        internal string ToTranslatedString(string atLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate,
                                           string bothLengthAndHistoryRequirementsTemplate,
                                           string oneSpecialCharacterRequirement,
                                           string oneCapitalLetterRequirement,
                                           string oneNumberRequirement,
                                           string lengthRequirement,
                                           string historySingularRequirement,
                                           string historyPluralRequirement)
        {
            string message = string.Empty;

            if (IsActive)
            {
                // Entries are listed as special character, capital letter, number, and joined with
                // a comma and a space.
                var listOfSpecificCharactersRequirement = new System.Collections.Generic.List<string>();

                if (PasswordHasToContainAtLeastOneSpecialCharacter)
                {
                    listOfSpecificCharactersRequirement.Add(oneSpecialCharacterRequirement);
                }

                if (PasswordHasToHaveMixedCaseOfLetters)
                {
                    listOfSpecificCharactersRequirement.Add(oneCapitalLetterRequirement);
                }

                if (PasswordHasToContainAtLeastOneNumber)
                {
                    listOfSpecificCharactersRequirement.Add(oneNumberRequirement);
                }

                // Formatted unconditionally, so a minimum length of 0 still yields a length text
                // with 0 in {0}.
                string lengthRequirement_AsString = string.Format(lengthRequirement,
                                                                  PasswordMinLength);

                string historyRequirement_AsString;

                // Only counts above 1 are formatted into the plural text, so 5 puts 5 in {0}; a
                // count of 1, 0 or below yields the singular text as given.
                if (NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew > 1)
                {
                    historyRequirement_AsString = string.Format(historyPluralRequirement,
                                                                NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew);
                }
                else
                {
                    historyRequirement_AsString = historySingularRequirement;
                }

                if (listOfSpecificCharactersRequirement.Count > 0)
                {
                    string listOfSpecificCharactersRequirementAsString = string.Join(", ", listOfSpecificCharactersRequirement);

                    message = string.Format(atLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate,
                                            listOfSpecificCharactersRequirementAsString,
                                            lengthRequirement_AsString,
                                            historyRequirement_AsString);
                }
                else
                {
                    message = string.Format(bothLengthAndHistoryRequirementsTemplate,
                                            lengthRequirement_AsString,
                                            historyRequirement_AsString);
                }
            }

            return message;
        }

        /// <summary>
        /// Expects a Configuration root with every setting as a direct child. A missing element
        /// makes .Value dereference null and throw NullReferenceException. bool.Parse accepts only
        /// true or false in any letter case, so a value such as 1 throws FormatException, and
        /// int.Parse throws on non-integers.
        /// </summary>
        internal static PasswordPolicySettings FromXmlString(string xml)
        {
            XElement configurationElement = XDocument.Load(new StringReader(xml))
                                                     .Element("Configuration");

            return new PasswordPolicySettings(bool.Parse(configurationElement.Element("PasswordPolicyActive").Value),
                                              int.Parse(configurationElement.Element("PasswordValidityInDays").Value),
                                              int.Parse(configurationElement.Element("NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew").Value),
                                              int.Parse(configurationElement.Element("PasswordMinLength").Value),
                                              bool.Parse(configurationElement.Element("PasswordHasToHaveMixedCaseOfLetters").Value),
                                              bool.Parse(configurationElement.Element("PasswordHasToContainAtLeastOneNumber").Value),
                                              bool.Parse(configurationElement.Element("PasswordHasToContainAtLeastOneSpecialCharacter").Value));
        }
    }
}
