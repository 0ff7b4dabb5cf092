/*
 * Hands out short letter identifiers for Guids, and within one generator instance every repeat of
 * a Guid gets the same identifier. The next identifier is held as a list of letter codes with the
 * least significant letter at index 0. The list is advanced after each new Guid and read in
 * reverse when turned into a string. The sequence runs A to Z, then BA to BZ, CA and so on up to
 * ZZ, then BAA.
 */
using System;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    internal class GroupsIdGenerator
    {
        /// <summary>
        /// ASCII codes for A and Z, the range each letter position cycles through.
        /// </summary>
        private const byte CharacterA = 65;
        private const byte CharacterZ = 90;

        private readonly List<byte> _curentIdentificatorChars;
        private readonly Dictionary<Guid, string> _identificators;

        internal GroupsIdGenerator()
        {
            _identificators = new Dictionary<Guid, string>();
            _curentIdentificatorChars = new List<byte>() { CharacterA };
        }

        /// <summary>
        /// Guid.Empty gives null and does not use up an identifier; a Guid seen before gets its
        /// stored identifier back.
        /// </summary>
        internal string GenerateFromGuid(Guid guid)
        {
            string generatedIdentificator = null;
            if (guid != Guid.Empty)
            {
                if (_identificators.ContainsKey(guid))
                {
                    generatedIdentificator = _identificators[guid];
                }
                else
                {
                    generatedIdentificator = CreateIdentificator(guid);
                }
            }

            return generatedIdentificator;
        }

        private string CreateIdentificator(Guid guid)
        {
            var identificator = GetCurentIdentificatorCharsStringValue();
            _identificators.Add(guid, identificator);
            UpdateCurentIdentificatorChars();

            return identificator;
        }

        private void UpdateCurentIdentificatorChars()
        {
            var isIdentificatorCharsUpdated = false;
            var curentIdentificatorCharIndex = 0;
            while (!isIdentificatorCharsUpdated)
            {
                // Increments the lowest position that is below Z, and carries on Z. Example: from
                // [Z] the carry resets every position to A and appends A, giving [A, A]; the loop
                // then moves to index 1 and raises it to B, so the next string is BA. From [Z, B],
                // index 0 resets to A and index 1 becomes C, giving CA.
                if (_curentIdentificatorChars[curentIdentificatorCharIndex] < CharacterZ)
                {
                    _curentIdentificatorChars[curentIdentificatorCharIndex] += 1;
                    isIdentificatorCharsUpdated = true;
                }
                else
                {
                    if (_curentIdentificatorChars.Count <= curentIdentificatorCharIndex + 1)
                    {
                        for (var i = 0; i < _curentIdentificatorChars.Count; i++)
                        {
                            _curentIdentificatorChars[i] = CharacterA;
                        }

                        _curentIdentificatorChars.Add(CharacterA);
                    }
                    else
                    {
                        _curentIdentificatorChars[curentIdentificatorCharIndex] = CharacterA;
                    }
                }

                curentIdentificatorCharIndex++;
            }
        }

        private string GetCurentIdentificatorCharsStringValue()
        {
            var strValue = string.Empty;

            // Reads from the highest index down so the most significant letter comes first.
            for (var i = _curentIdentificatorChars.Count - 1; i >= 0; i--)
            {
                strValue += ((char)_curentIdentificatorChars[i]).ToString();
            }

            return strValue;
        }
    }
}
