/*
 * Gives each distinct non-empty GUID a short letter label in the sequence A, B, …, Z, AA, AB, …,
 * ZZ, AAA and remembers it, so within one instance the same GUID always gets the same label. The
 * current label is a list of ASCII letter codes stored least significant letter first.
 * CreateIdentificator turns that list into a string, records it for the GUID, then advances the
 * list for the next new GUID.
 */
using System;
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.BookingSheets
{
	public class BookingSheetGroupsIdGenerator
	{
		private const byte CharacterA = 65;
		private const byte CharacterZ = 90;

		private readonly List<byte> _curentIdentificatorChars;
		private readonly Dictionary<Guid, string> _identificators;

		internal BookingSheetGroupsIdGenerator()
		{
			_identificators = new Dictionary<Guid, string>();
			_curentIdentificatorChars = new List<byte>
			{
				CharacterA
			};
		}

		/// <summary>
		/// Guid.Empty yields null and uses up no label. A GUID seen before gets its stored label
		/// back without advancing the counter.
		/// </summary>
		internal string GenerateFromGuid(Guid guid)
		{
			string identificator = null;
			if (guid != Guid.Empty)
			{
				identificator = _identificators.ContainsKey(guid) ? _identificators[guid] : CreateIdentificator(guid);
			}
			return identificator;
		}

		private string CreateIdentificator(Guid guid)
		{
			var result = GetCurentIdentificatorCharsStringValue();
			_identificators.Add(guid, result);
			UpdateCurentIdentificatorChars();
			return result;
		}

		/// <summary>
		/// Carries like an odometer over A–Z, starting with the last letter. Example: "AZ" is
		/// stored as [Z,A]: Z becomes A, then A becomes B, giving "BA". At "ZZ" every position is
		/// Z, so all reset to A and one more A is added, giving "AAA".
		/// </summary>
		private void UpdateCurentIdentificatorChars()
		{
			var looped = false;
			var index = 0;

			while (!looped)
			{
				if (_curentIdentificatorChars[index] < CharacterZ)
				{
					_curentIdentificatorChars[index]++;
					looped = true;
				}
				else
				{
					if (_curentIdentificatorChars.Count <= index + 1)
					{
						for (var i = 0; i < _curentIdentificatorChars.Count; i++)
						{
							_curentIdentificatorChars[i] = CharacterA;
						}

						_curentIdentificatorChars.Add(CharacterA);
						looped = true;
					}
					else
					{
						_curentIdentificatorChars[index] = CharacterA;
					}
				}
				index++;
			}
		}

		/// <summary>
		/// Reads the list backwards, so its first element becomes the string's last character.
		/// </summary>
		private string GetCurentIdentificatorCharsStringValue()
		{
			var result = string.Empty;
			for (var i = _curentIdentificatorChars.Count - 1; i >= 0; i--)
			{
				result += (char)_curentIdentificatorChars[i];
			}

			return result;
		}
	}
}
