/*
 * Maps PrintTemplateCompatibility values to the strings stored in PT_Compatibility and back.
 * PrintTemplateFactory uses it to decode a loaded row, matching stored text case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.PrintTemplates
{
   internal class PrintTemplateCompatibilityToDbValueConverter
   {
      private const string Ham = "HAM";
      private const string Upl = "UPL";

      /// <summary>
      /// One table serves both directions, so a new compatibility value needs only one entry here.
      /// </summary>
      private static readonly Dictionary<PrintTemplateCompatibility, string> Items = new Dictionary<PrintTemplateCompatibility, string>()
                                                                        {
                                                                           {PrintTemplateCompatibility.Ham, Ham},
                                                                           {PrintTemplateCompatibility.Upl, Upl}
                                                                        };
      /// <summary>
      /// Indexer lookup: an enum value without an entry throws KeyNotFoundException.
      /// </summary>
      internal string Convert(PrintTemplateCompatibility compatibility)
      {
         return Items[compatibility];
      }

      internal PrintTemplateCompatibility Convert(string compatibility)
      {
         // Linear, ordinal case-insensitive search, so "ham" yields Ham. Null or unmatched text
         // leaves First with no match, which throws InvalidOperationException.
         return Items.First(x => string.Compare(compatibility, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
      }
   }
}
