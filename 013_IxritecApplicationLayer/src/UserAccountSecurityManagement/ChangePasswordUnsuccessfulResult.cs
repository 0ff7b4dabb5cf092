/*
 * Turns a rejected password change into requirement flags and a localized message. FromXmlString
 * reads a failure document whose Errors element lists one child per broken rule. It builds the
 * result through the private constructor, so every instance holds non-null history and length info
 * objects, and the not-compliant subtypes appear exactly when the matching error element was
 * present. ToTranslatedString then picks one of several caller-supplied format templates, chosen
 * by which rule groups failed, and fills it only with the failing requirements. Success is always
 * false, which lets callers tell this result from ChangePasswordSuccessfulResult through the base
 * class.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    internal class ChangePasswordUnsuccessfulResult : ChangePasswordResult
    {
        /// <summary>
        /// Private, so FromXmlString is the only way to build an instance, which keeps the casts in
        /// ToTranslatedString valid.
        /// </summary>
        private ChangePasswordUnsuccessfulResult(HistoricalPasswordInfo historicalPasswordInfo,
                                                 PasswordLengthInfo passwordLengthInfo,
                                                 bool missingLettersWithMixedCase,
                                                 bool missingAtLeastOneNumber,
                                                 bool missingAtLeastOneSpecialCharacter)
        {
            HistoricalPasswordInfo = historicalPasswordInfo;
            PasswordLengthInfo = passwordLengthInfo;
            MissingLettersWithMixedCase = missingLettersWithMixedCase;
            MissingAtLeastOneNumber = missingAtLeastOneNumber;
            MissingAtLeastOneSpecialCharacter = missingAtLeastOneSpecialCharacter;
        }

        internal override bool Success
        {
            get
            {
                return false;
            }
        }

        internal HistoricalPasswordInfo HistoricalPasswordInfo { get; private set; }

        internal PasswordLengthInfo PasswordLengthInfo { get; private set; }

        internal bool MissingLettersWithMixedCase { get; private set; }

        internal bool MissingAtLeastOneNumber { get; private set; }

        internal bool MissingAtLeastOneSpecialCharacter { get; private set; }

        /// <summary>
        /// Builds the message from three parts, each present only when its rule failed: a
        /// comma-joined list of missing character classes, a length text and a history text.
        /// Templates that take the list put it in {0}, followed by the length or history texts in
        /// {1} and {2}; the other templates start at {0}. The same either-template serves length
        /// alone or history alone. Returns an empty string when no rule failed.
        /// </summary>
        internal string ToTranslatedString(string atLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate,
                                           string atLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate,
                                           string atLeastOneSpecificCharacterRequirement,
                                           string bothLengthAndHistoryRequirementsTemplate,
                                           string eitherLengthOrHistoryRequirementTemplate,
                                           string oneSpecialCharacterRequirement,
                                           string oneCapitalLetterRequirement,
                                           string oneNumberRequirement,
                                           string lengthRequirement,
                                           string historySingularRequirement,
                                           string historyPluralRequirement)
        {
            string message = string.Empty;

            // The order is fixed: special-character text, then capital-letter text, then number
            // text, joined with a comma and a space.
            var listOfSpecificCharactersRequirement = new List<string>();

            if (MissingAtLeastOneSpecialCharacter)
            {
                listOfSpecificCharactersRequirement.Add(oneSpecialCharacterRequirement);
            }

            if (MissingLettersWithMixedCase)
            {
                listOfSpecificCharactersRequirement.Add(oneCapitalLetterRequirement);
            }

            if (MissingAtLeastOneNumber)
            {
                listOfSpecificCharactersRequirement.Add(oneNumberRequirement);
            }

            // Stays null unless the length rule failed; the template choice below tests for null.
            string lengthRequirementAsString = null;

            if (!PasswordLengthInfo.IsCompliant)
            {
                // The cast holds because FromXmlString creates PasswordLengthNotCompliantInfo
                // whenever the length element is present; for a MinLength of 8, the length
                // template gets 8 in {0}.
                lengthRequirementAsString = string.Format(lengthRequirement,
                                                           ((PasswordLengthNotCompliantInfo)PasswordLengthInfo).MinLength);
            }

            string historyRequirementAsString = null;

            if (!HistoricalPasswordInfo.IsCompliant)
            {
                var historicalPasswordNotCompliantInfo = (HistoricalPasswordNotCompliantInfo)HistoricalPasswordInfo;

                // Only counts above 1 use the plural template with the count in {0}, so a count of
                // 3 formats historyPluralRequirement with 3; a count of 1, 0 or below uses the
                // singular text unformatted.
                if (historicalPasswordNotCompliantInfo.NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew > 1)
                {
                    historyRequirementAsString = string.Format(historyPluralRequirement,
                                                                historicalPasswordNotCompliantInfo.NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew);
                }
                else
                {
                    historyRequirementAsString = historySingularRequirement;
                }
            }

            // With character requirements present, the joined list is always argument {0}, and the
            // length and history texts follow it.
            if (listOfSpecificCharactersRequirement.Count > 0)
            {
                string listOfSpecificCharactersRequirementAsString = string.Join(", ", listOfSpecificCharactersRequirement);

                if (lengthRequirementAsString != null && historyRequirementAsString != null)
                {
                    message = string.Format(atLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate,
                                            listOfSpecificCharactersRequirementAsString,
                                            lengthRequirementAsString,
                                            historyRequirementAsString);
                }
                else if (lengthRequirementAsString != null)
                {
                    // Example: a missing number plus a MinLength of 8, with history passing, puts
                    // the number text in {0} and the length text formatted with 8 in {1}.
                    message = string.Format(atLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate,
                                            listOfSpecificCharactersRequirementAsString,
                                            lengthRequirementAsString);
                }
                else if (historyRequirementAsString != null)
                {
                    message = string.Format(atLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate,
                                            listOfSpecificCharactersRequirementAsString,
                                            historyRequirementAsString);
                }
                else
                {
                    message = string.Format(atLeastOneSpecificCharacterRequirement,
                                            listOfSpecificCharactersRequirementAsString);
                }
            }

            else if (lengthRequirementAsString != null && historyRequirementAsString != null)
            {
                // No character class is missing, so the length and history texts alone fill the
                // templates starting at {0}.
                message = string.Format(bothLengthAndHistoryRequirementsTemplate,
                                        lengthRequirementAsString,
                                        historyRequirementAsString);
            }
            else if (lengthRequirementAsString != null)
            {
                message = string.Format(eitherLengthOrHistoryRequirementTemplate,
                                        lengthRequirementAsString);
            }
            else if (historyRequirementAsString != null)
            {
                message = string.Format(eitherLengthOrHistoryRequirementTemplate,
                                        historyRequirementAsString);
            }

            // Stays empty when no character flag is set and both length and history passed.
            return message;
        }

        /// <summary>
        /// Parses the body the service returns with status 422. A missing
        /// ChangePasswordRequestFailure or Errors element makes the chained Element call
        /// dereference null and throw NullReferenceException.
        /// </summary>
        internal static ChangePasswordUnsuccessfulResult FromXmlString(string xml)
        {
            XElement errorsElement = XDocument.Load(new StringReader(xml))
                                              .Element("ChangePasswordRequestFailure")
                                              .Element("Errors");

            HistoricalPasswordInfo historicalPasswordInfo = null;

            var matchingHistoricalPasswordFoundElement = errorsElement.Element("MatchingHistoricalPasswordFound");

            // An absent MatchingHistoricalPasswordFound element means the history rule passed.
            // When it is present, it must contain an integer
            // NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew child, or parsing throws.
            if (matchingHistoricalPasswordFoundElement == null)
            {
                historicalPasswordInfo = new HistoricalPasswordCompliantInfo();
            }
            else
            {
                historicalPasswordInfo = new HistoricalPasswordNotCompliantInfo(
                    int.Parse(matchingHistoricalPasswordFoundElement.Element("NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew").Value));
            }

            PasswordLengthInfo passwordLengthInfo = null;

            var passwordTooShortElement = errorsElement.Element("PasswordTooShort");

            // The length check follows the same presence rule: a PasswordTooShort element must
            // carry an integer MinLength child.
            if (passwordTooShortElement == null)
            {
                passwordLengthInfo = new PasswordLengthCompliantInfo();
            }
            else
            {
                passwordLengthInfo = new PasswordLengthNotCompliantInfo(int.Parse(passwordTooShortElement.Element("MinLength").Value));
            }

            // The three character flags depend only on whether each element exists; their content
            // is ignored.
            return new ChangePasswordUnsuccessfulResult(historicalPasswordInfo,
                                                        passwordLengthInfo,
                                                        errorsElement.Element("MissingLettersWithMixedCase") != null,
                                                        errorsElement.Element("MissingAtLeastOneNumber") != null,
                                                        errorsElement.Element("MissingAtLeastOneSpecialCharacter") != null);
        }
    }
}
