/*
 * Maps a client platform to the template file extensions it accepts: Win gets frx only, Net gets
 * frx, xls and xlsx, and the iPad, iPhone and Android platforms get xls and xlsx.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.PrintTemplates
{
    internal class PrintTemplatePlatformToFormatsConverter
    {
        private const string XlsFileExtension = "xls";
        private const string XlsxFileExtension = "xlsx";
        private const string FrxFileExtension = "frx";

        /// <summary>
        /// Built once per process and shared by all converter instances; the extensions are stored
        /// without a leading dot.
        /// </summary>
        private static readonly Dictionary<PlatformType, IEnumerable<string>> Items = new Dictionary<PlatformType, IEnumerable<string>>()
        {
            {PlatformType.Win, new List<string> {FrxFileExtension}},
            {PlatformType.iPad, new List<string> {XlsFileExtension, XlsxFileExtension}},
            {PlatformType.iPhone, new List<string> {XlsFileExtension, XlsxFileExtension}},
            {PlatformType.Net, new List<string> {FrxFileExtension, XlsFileExtension, XlsxFileExtension}},
            {PlatformType.AndroidPhone, new List<string> {XlsFileExtension, XlsxFileExtension}},
            {PlatformType.AndroidTablet, new List<string> {XlsFileExtension, XlsxFileExtension}}
        };

        internal IEnumerable<string> Convert(PlatformType platformType)
        {
            // A PlatformType value absent from the table makes the indexer throw
            // KeyNotFoundException. For example, Convert(PlatformType.Net) returns the shared list
            // holding "frx", "xls" and "xlsx".
            return Items[platformType];
        }
    }
}
