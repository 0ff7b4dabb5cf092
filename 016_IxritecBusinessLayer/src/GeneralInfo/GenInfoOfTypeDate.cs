/*
 * Holds a date answer. The constructor first tries parsing with the current culture, then a fixed
 * set of month-first and day-first formats in the invariant culture. A stored value that fits
 * neither becomes DateTime.MinValue, so it still counts as answered. The setter stores only the
 * date part and saves, as an insert when there was no previous value.
 */
using System;
using System.Globalization;

namespace Ixritec.BusinessLayer.GeneralInfo
{
    public class GenInfoOfTypeDate : GenInfo
    {
        private DateTime? _answer;

        internal GenInfoOfTypeDate(int genInfoInternalId, string refId, string refId2, Action actionAfterExecute, bool allReadOnly)
            : base(genInfoInternalId, refId, refId2, actionAfterExecute, allReadOnly)
        {
            if (!string.IsNullOrWhiteSpace(RawAnswer))
            {
                DateTime dateTime;
                // TryParse uses the current culture, so whether the month or the day comes first
                // in an ambiguous string depends on the machine's settings.
                if (DateTime.TryParse(RawAnswer, out dateTime))
                {
                    _answer = dateTime;
                    return;
                }
                try
                {
                    // The hh pattern is 12-hour, so the formats without tt use HH and accept hours
                    // 00 to 23.
                    string[] formats = { "M/d/yyyy hh:mm:ss tt",
                                 "MM/dd/yyyy hh:mm:ss tt",
                                 "d/M/yyyy hh:mm:ss tt",
                                 "dd/MM/yyyy hh:mm:ss tt",
                                 "M/d/yyyy HH:mm:ss",
                                 "MM/dd/yyyy HH:mm:ss",
                                 "d/M/yyyy HH:mm:ss",
                                  "dd/MM/yyyy HH:mm:ss"
                               };


                    // AllowWhiteSpaces lets extra leading, trailing and inner spaces pass. A
                    // string matching none of the formats throws FormatException, which is caught
                    // below.
                    _answer = DateTime.ParseExact(
                            RawAnswer
                           , formats,
                             CultureInfo.InvariantCulture,
                             DateTimeStyles.AllowWhiteSpaces
                            );
                }
                catch (FormatException)
                {
                    _answer = DateTime.MinValue;
                }


            }
        }

        public DateTime? Answer
        {
            get => _answer;
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                var saveAsInsert = !_answer.HasValue;

                _answer = value;
                // The time of day is dropped; the dots are literal separators between a four-digit
                // year, a two-digit month and a two-digit day.
                SetRawAnswer(_answer.HasValue ? _answer.Value.ToString("yyyy.MM.dd") : null);
                Save(saveAsInsert);
            }
        }

        public override GenInfoType Type => GenInfoType.Date;

        public override bool IsAnswered => Answer.HasValue;
    }
}
