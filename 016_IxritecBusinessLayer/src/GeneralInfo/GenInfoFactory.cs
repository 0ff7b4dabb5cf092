/*
 * Builds the typed general-info object for one record and converts answers between option lists
 * and positional strings. CreateGenInfo reads the stored type text for an id and picks a subclass
 * by its leading code. The option helpers parse a semicolon-separated list into options numbered
 * by position, encode a selection as one character per option, and decode such a string back into
 * options, so both directions depend on the option list keeping one order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Ixritec.BusinessLayer.GeneralInfo
{
    internal class GenInfoFactory
    {
        internal const string TypeSelectStatement = "SELECT GIT_ANS from GenInfoT where GIT_ID = @gitId";

        /// <summary>
        /// Codes are matched case-insensitively, so "cbx" picks the same class as "CBX"; CMB and
        /// RDB both give a one-from-many item, and a code that matches no branch returns null.
        /// </summary>
        internal GenInfo CreateGenInfo(int genInfoInternalId, string refId, string refId2, Action actionAfterExecute, bool allReadOnly)
        {
            GenInfo genInfo = null;

            // Only the text before the first ':' counts as the code: "NUM:..." gives "NUM", and a
            // value without ':' is used whole.
            string genInfoType = DatabaseContext.Current.Database.ExecuteScalar<string>(TypeSelectStatement,
                    true,
                    new Infrastructure.Database.DbWrappers.DbIntParameter("gitId", genInfoInternalId))
                    .Split(new[] { ':' })[0];

            if (CompareGeneralInfoTypes(genInfoType, "TXT"))
            {
                genInfo = new GenInfoOfTypeText(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly);
            }
            else if (CompareGeneralInfoTypes(genInfoType, "NUM"))
            {
                genInfo = new GenInfoOfTypeDecimal(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly);
            }
            else if (CompareGeneralInfoTypes(genInfoType, "CBX"))
            {
                genInfo = new GenInfoOfTypeManyFromMany(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly);
            }
            else if (CompareGeneralInfoTypes(genInfoType, "CMB") ||
                CompareGeneralInfoTypes(genInfoType, "RDB"))
            {
                genInfo = new GenInfoOfTypeOneFromMany(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly);
            }
            else if (CompareGeneralInfoTypes(genInfoType, "DAT"))
            {
                genInfo = new GenInfoOfTypeDate(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly);
            }
            else if (CompareGeneralInfoTypes(genInfoType, "CUS"))
            {
                genInfo = new GenInfoOfTypeCustomer(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly);
            }
            else if (CompareGeneralInfoTypes(genInfoType, "CON"))
            {
                genInfo = new GenInfoOfTypeContact(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly);
            }
            else if (CompareGeneralInfoTypes(genInfoType, "PRD"))
            {
                genInfo = new GenInfoOfTypeProduct(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly);
            }
            else if (CompareGeneralInfoTypes(genInfoType, "LOG"))
            {
                genInfo = new GenInfoOfTypeLogical(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly);
            }

            return genInfo;
        }

        private bool CompareGeneralInfoTypes(string generalInfoType, string comparedType) =>
            generalInfoType.Equals(comparedType, StringComparison.CurrentCultureIgnoreCase);

        /// <summary>
        /// Each option yields '1' if the selection contains it, by the option's own equality, else
        /// '0', in option order: selection [Blue] over [Red, Green, Blue] gives "001". Selected
        /// items that are not among the options leave no mark.
        /// </summary>
        internal string ConvertAnswersToRawAnswer(IEnumerable<GenInfoAnswerOption> answers, IEnumerable<GenInfoAnswerOption> possibleAnswers)
        {
            var answerString = new StringBuilder();

            foreach (var possibleAnswer in possibleAnswers)
            {
                answerString.Append(answers.Contains(possibleAnswer) ? '1' : '0');
            }

            return answerString.ToString();
        }

        /// <summary>
        /// Same walk as ConvertAnswersToRawAnswer, but unselected positions get '_' instead of '0',
        /// so [Blue] over three options gives "__1".
        /// </summary>
        internal string ConvertAnswersToRawAnswerForFilters(IEnumerable<GenInfoAnswerOption> answers, IEnumerable<GenInfoAnswerOption> possibleAnswers)
        {
            var answerString = new StringBuilder();
            foreach (var possibleAnswer in possibleAnswers)
            {
                answerString.Append(answers.Contains(possibleAnswer) ? '1' : '_');
            }
            return answerString.ToString();
        }

        /// <summary>
        /// Starts just past the first ':', or at 0 when there is none because IndexOf returns -1.
        /// "CBX:Red;Green" gives Red at index 0 and Green at index 1, the positions the encoders
        /// and GetSetAnswersFromString use.
        /// </summary>
        internal IEnumerable<GenInfoAnswerOption> GetPossibleAnswersFromString(string answerFormat)
        {
            int semicolonIndex = answerFormat.IndexOf(':') + 1;
            semicolonIndex = Math.Min(semicolonIndex, answerFormat.Length - 1);
            string possibleAnswerFormattedString = answerFormat.Substring(semicolonIndex);

            return ParsePossibleAnswers(possibleAnswerFormattedString)
                .Select((x, index) => new GenInfoAnswerOption(x, index))
                .ToList();
        }

        /// <summary>
        /// A '1' at position i adds the i-th option, any other character adds nothing, and
        /// positions past the last option are ignored: "101" over [Red, Green, Blue] gives [Red,
        /// Blue]. A null raw answer gives an empty list.
        /// </summary>
        internal List<GenInfoAnswerOption> GetSetAnswersFromString(string rawAnswer, IEnumerable<GenInfoAnswerOption> possibleAnswers)
        {
            int i = 0;
            var converted = possibleAnswers as GenInfoAnswerOption[] ?? possibleAnswers.ToArray();

            var result = new List<GenInfoAnswerOption>();

            if (rawAnswer != null)
            {
                foreach (var x in rawAnswer)
                {
                    if (x.Equals('1') && i < converted.Length)
                    {
                        result.Add(converted.ToArray()[i]);
                    }
                    i++;
                }
            }
            return result;
        }

        private IEnumerable<string> ParsePossibleAnswers(string answers)
        {
            IList<string> result = new List<string>();
            // Splits only at semicolons followed by an even number of quote characters up to the
            // end, which means semicolons outside quotes: "a;b";c splits into "a;b" and c, and the
            // quotes are then trimmed to give a;b.
            var chunks = new Regex(";(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");

            var possibleAnswers = chunks.Split(answers);

            for (int i = 0; i < possibleAnswers.Length; i++)
            {
                result.Add(TrimFirstAndLastQuota(possibleAnswers[i]));
            }

            return result;
        }

        /// <summary>
        /// Drops at most one leading and one trailing '"', each checked on its own, so a lone quote
        /// becomes an empty string and inner quotes stay.
        /// </summary>
        private static string TrimFirstAndLastQuota(string input)
        {
            var result = input;
            if (result.Length > 0 && result[0] == '"') result = result.Substring(1);
            if (result.Length > 0 && result[result.Length - 1] == '"') result = result.Substring(0, result.Length - 1);
            return result;
        }

        /// <summary>
        /// Builds one quoted string per selected option, each with a single '1' at that option's
        /// position, joined by commas: [Red, Blue] over [Red, Green, Blue] gives '100','001'. An
        /// empty selection gives an empty string.
        /// </summary>
        public string ConvertAnswersToRawAnswerForFiltersWithInOperator(
         IEnumerable<GenInfoAnswerOption> answers,
         IEnumerable<GenInfoAnswerOption> possibleAnswers)
        {
            var preparedAnswers = new List<string>();

            foreach (var answer in answers)
            {
                var answerString = new StringBuilder();
                foreach (var possibleAnswer in possibleAnswers)
                {
                    answerString.Append(possibleAnswer.Equals(answer) ? '1' : '0');
                }
                preparedAnswers.Add($"'{answerString}'");
            }

            return string.Join(",", preparedAnswers);
        }
    }
}
