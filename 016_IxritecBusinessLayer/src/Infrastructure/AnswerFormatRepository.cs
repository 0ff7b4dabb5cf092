/*
 * Interprets a colon-separated answer format string, where the segment at the constructor's start
 * index is read as a number or text format, and the segment after it as allowed ranges. The same
 * two segments also supply the product group and category ids. The format segment gives digit
 * counts, decimal places or a maximum string length, and each falls back to a constructor default
 * when the segment can't supply a value. The Has checks combine these values to validate a decimal
 * answer, and each treats a null answer as valid. Ranges and format values are re-parsed on every
 * access, while the two ids are parsed once and cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixritec.BusinessLayer.Infrastructure
{
    internal class AnswerFormatRepository
    {
        internal const int GenInfoStartIndex = 2;
        internal const int FormStartIndex = 1;
        internal const int MonitoringStartIndex = 0;

        private readonly string _answerFormat;
        /// <summary>
        /// Index of the colon-separated segment read as the format and as the group id; the segment
        /// after it is read as ranges and as the category id.
        /// </summary>
        private readonly int _startIndexSplit;
        private readonly int _defaultNumberOfDigits;
        private readonly int _defaultNumberOfDecimalPlaces;
        private readonly int _defaultMaxStringLength;

        private int? _productCategoryId;
        private int? _productGroupId;

        /// <summary>
        /// These flags make each id parse only once, so a null result is cached as well instead of
        /// being parsed again.
        /// </summary>
        private bool _wasProductCategoryIdParsed;
        private bool _wasProductGroupIdParsed;

        /// <summary>
        /// The defaults apply whenever the format segment is missing or empty, and for
        /// MaxStringLength also when the segment is not an integer.
        /// </summary>
        internal AnswerFormatRepository(string answerFormat, int startIndexSplit, int defaultNumberOfDigits = 14, int defaultNumberOfDecimalPlaces = 4, int defaultMaxStringLength = 1024)
        {
            _answerFormat = answerFormat;
            _startIndexSplit = startIndexSplit;
            _defaultNumberOfDigits = defaultNumberOfDigits;
            _defaultNumberOfDecimalPlaces = defaultNumberOfDecimalPlaces;
            _defaultMaxStringLength = defaultMaxStringLength;
        }

        internal List<Range<decimal>> AllowedRanges
        {
            get
            {
                var ranges = new List<Range<decimal>>();

                // With a null or empty format, or too few segments, the list comes back empty;
                // every access splits the string again and builds a new list.
                if (!string.IsNullOrEmpty(_answerFormat) && _answerFormat.Split(':').Length > _startIndexSplit + 1)
                {
                    var allowedRangesRaw = _answerFormat.Split(':')[_startIndexSplit + 1];

                    if (!string.IsNullOrEmpty(allowedRangesRaw))
                    {
                        // Each ';'-separated entry is one range, e.g. "1-5;10" gives 1..5 and
                        // 10..10; whitespace-only entries are skipped.
                        var rangesRaw = allowedRangesRaw.Split(';');
                        foreach (var rangeRaw in rangesRaw)
                        {
                            if (string.IsNullOrWhiteSpace(rangeRaw))
                                continue;

                            // The allowed range consists of two range extremes. When we have negative allowed values inside a range, the range extremes are separated with '-', so we have to take special care.
                            var rangeExtremes = rangeRaw.Split('-');

                            string rangeMinExtremeCandidate = null;
                            string rangeMaxExtremeCandidate = null;
                            bool rangeExtremeIsNegative = false;

                            // Trace for "-5--3": the pieces are "", "5", "", "3"; each empty piece
                            // marks the next number as negative, giving min -5 and max -3. Pieces
                            // after the second number are ignored.
                            foreach (var rangeExtremeRaw in rangeExtremes)
                            {
                                var rangeExtreme = rangeExtremeRaw.Trim();
                                if (string.IsNullOrEmpty(rangeExtreme)) // Aha, we are in the middle of a group of '-'s!
                                {
                                    rangeExtremeIsNegative = true;
                                    continue;
                                }

                                if (rangeMinExtremeCandidate == null)
                                {
                                    rangeMinExtremeCandidate = rangeExtremeIsNegative ? "-" + rangeExtreme : rangeExtreme;
                                    rangeExtremeIsNegative = false;
                                    continue;
                                }

                                if (rangeMaxExtremeCandidate == null)
                                {
                                    rangeMaxExtremeCandidate = rangeExtremeIsNegative ? "-" + rangeExtreme : rangeExtreme;
                                }
                            }

                            // A single number becomes a range with equal ends. Text that is not an
                            // invariant-culture decimal, or an entry with no number at all, makes
                            // decimal.Parse throw.
                            ranges.Add(
                                new Range<decimal>(
                                     decimal.Parse(rangeMinExtremeCandidate, CultureInfo.InvariantCulture)
                                    ,decimal.Parse(rangeMaxExtremeCandidate ?? rangeMinExtremeCandidate, CultureInfo.InvariantCulture)
                                  )
                                );
                            
                        }
                    }
                }

               return ranges;
            }
        }

        internal int NumberOfDigits
        {
            get
            {
                var result = _defaultNumberOfDigits;

                if (!string.IsNullOrEmpty(_answerFormat) && _answerFormat.Split(':').Count() > _startIndexSplit)
                {
                    var formatRaw = _answerFormat.Split(':')[_startIndexSplit];
                    if (!string.IsNullOrEmpty(formatRaw))
                    {
                        // Counts every character except dots, so a format such as "000.00" gives 5
                        // digits in total.
                        result = formatRaw.Replace(".", string.Empty).Length;
                    }
                }
                return result;
            }
        }

        internal int NumberOfDecimalPlaces
        {
            get
            {
                var result = _defaultNumberOfDecimalPlaces;

                if (!string.IsNullOrEmpty(_answerFormat) && _answerFormat.Split(':').Count() > _startIndexSplit)
                {
                    var formatRaw = _answerFormat.Split(':')[_startIndexSplit];
                    if (!string.IsNullOrEmpty(formatRaw))
                    {
                        // The part after the first dot gives the places, e.g. "000.00" gives 2; a
                        // format without a dot gives 0 rather than the default.
                        if (formatRaw.Split('.').Count() > 1)
                        {
                            result = formatRaw.Split('.')[1].Length;
                        }
                        else
                        {
                            result = 0;
                        }
                    }
                }
                return result;
            }
        }

        internal int MaxStringLength
        {
            get
            {
                var result = _defaultMaxStringLength;

                if (!string.IsNullOrEmpty(_answerFormat) && _answerFormat.Split(':').Count() > _startIndexSplit)
                {
                    var formatRaw = _answerFormat.Split(':')[_startIndexSplit];
                    if (!string.IsNullOrEmpty(formatRaw))
                    {
                        // The whole segment must parse as an int, e.g. "255" gives 255; "000.00"
                        // falls back to the default, because TryParse sets result to 0 on failure.
                        result = (int.TryParse(formatRaw, out result) ? result : _defaultMaxStringLength);

                        
                    }
                }
                return result;
            }
        }

        internal int? ProductCategoryId
        {
            get
            {
                if (!_wasProductCategoryIdParsed)
                {
                    // The category id comes from the segment after the format one, the same
                    // segment AllowedRanges reads.
                    _productCategoryId = this.GetIdOfProductRestrictionObject(_startIndexSplit + 1);
                    _wasProductCategoryIdParsed = true;
                }
                return _productCategoryId;
            }
        }

        internal int? ProductGroupId
        {
            get
            {
                if (!_wasProductGroupIdParsed)
                {
                    // The group id is read from the format segment itself, so it is set only when
                    // that segment is a plain integer.
                    _productGroupId = this.GetIdOfProductRestrictionObject(_startIndexSplit);
                    _wasProductGroupIdParsed = true;
                }
                return _productGroupId;
            }
        }

        internal bool HasAnswerValidRange(decimal? value)
        {
            var result = true;
            // A null value or an empty range list passes; each use of AllowedRanges here parses
            // the format string again.
            if (value != null && (this.AllowedRanges != null) && this.AllowedRanges.Count > 0)
            {
                // Bounds are inclusive and one matching range is enough, e.g. 5 passes "1-5;10"
                // while 7 fails.
                result = this.AllowedRanges.Any(
                            range =>
                            (range.Maximum >= value.GetValueOrDefault() && range.Minimum <= value.GetValueOrDefault())
                         );
            }
            return result;
        }

        internal bool HasValidDecimalPlaces(decimal? value)
        {
            var result = true;
            if (value != null)
            {
                // Dividing by one with the highest scale strips trailing zeros from the scale.
                decimal oneWithMaxScale = new decimal(268435456, 1042612833, 542101086, false, 28);
                var normalizedValue = Math.Abs(value.Value) / oneWithMaxScale;
                // decimal.GetBits()[3] holds the scale in bits 16 to 23, which is byte 2 of
                // BitConverter's output on a little-endian machine; e.g. 1.2300 normalizes to
                // 1.23, scale 2, which passes when two places are allowed.
                result = (BitConverter.GetBytes(decimal.GetBits(normalizedValue)[3])[2] <= this.NumberOfDecimalPlaces);
            }
            return result;
        }

        internal bool HasValidNumbeOfDigits(decimal? value)
        {
            var result = true;
            if (value != null)
            {
                // Counts integer digits as floor(log10|v|)+1 and compares them with the digits
                // left after the decimal places; with "000.00" that leaves 3, so 123.45 passes
                // (log10 about 2.09 gives 3) and 1000 fails (4). Zero and values below 1 count as
                // zero or fewer digits and pass.
                result = (Math.Floor(Math.Log10(Math.Abs((double)value.Value)) + 1) <= (this.NumberOfDigits - this.NumberOfDecimalPlaces));
            }
            return result;
        }

        private int? GetIdOfProductRestrictionObject(int startIndexSplit)
        {
            int? result = null;
            // Returns null when the format is null or empty, has too few segments, or the chosen
            // segment is empty or not an int.
            if (!string.IsNullOrEmpty(_answerFormat) && _answerFormat.Split(':').Length > startIndexSplit)
            {
                var formatRaw = _answerFormat.Split(':')[startIndexSplit];
                if (!string.IsNullOrEmpty(formatRaw))
                {
                    int id;
                    result = !int.TryParse(formatRaw, out id) ? null : (int?) id;
                }
            }
            return result;
        }
    }
}
