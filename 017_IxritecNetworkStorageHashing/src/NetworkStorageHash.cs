/*
 * Builds and parses storage filenames of the form prefix_yyyyMMdd_guid.ext. GetFilename looks up
 * the prefix for an object type, stamps the current UTC date and a new GUID. GetFilenameParts
 * reverses this: it splits a name into its prefix, year and month, plus a three-digit bucket
 * derived from the GUID. The static constructor fills both lookup tables before either method can
 * run. The reverse table is also what validates prefixes during parsing.
 */
namespace Ixritec.NetworkStorageHashing
{
    using System;
    using System.Collections.Generic;

    public static class NetworkStorageHash
    {
        public enum ObjectType
        {
            Master,
            TransactionLegal,
            TransactionMerchandising,
            WithoutPrefix,
            Attachment,
            B_Com,
            CardIndividuals,
            Documents,
            Form,
            FormAnswerPhoto,
            GeneralBin,
            Image,
            IssueFile,
            LocationPhoto,
            MetaData,
            Payment,
            Photo,
            PosAuditItemPhoto,
            PosMaterialItemImage,
            User,
            VehiclePhoto
        }

        private static readonly IDictionary<ObjectType, string> ObjectToString = new Dictionary<ObjectType, string>();
        /// <summary>
        /// Case-insensitive reverse of ObjectToString, so every prefix there must be unique or the
        /// static constructor's Add throws.
        /// </summary>
        private static readonly IDictionary<string, ObjectType> stringToObject = new Dictionary<string, ObjectType>(StringComparer.OrdinalIgnoreCase);

        static NetworkStorageHash()
        {
            ObjectToString.Add(ObjectType.Master, "M");
            ObjectToString.Add(ObjectType.TransactionLegal, "TL");
            ObjectToString.Add(ObjectType.TransactionMerchandising, "TM");
            // Registering the empty string lets CheckPrefix accept names that carry no prefix.
            ObjectToString.Add(ObjectType.WithoutPrefix, string.Empty);
            ObjectToString.Add(ObjectType.Attachment, "AT");
            ObjectToString.Add(ObjectType.B_Com, "BC");
            ObjectToString.Add(ObjectType.CardIndividuals, "CI");
            ObjectToString.Add(ObjectType.Documents, "D");
            ObjectToString.Add(ObjectType.Form, "F");
            ObjectToString.Add(ObjectType.FormAnswerPhoto, "FAP");
            ObjectToString.Add(ObjectType.GeneralBin, "GB");
            ObjectToString.Add(ObjectType.Image, "I");
            ObjectToString.Add(ObjectType.IssueFile, "IF");
            ObjectToString.Add(ObjectType.LocationPhoto, "LP");
            ObjectToString.Add(ObjectType.MetaData, "MD");
            ObjectToString.Add(ObjectType.Payment, "P");
            ObjectToString.Add(ObjectType.Photo, "PH");
            ObjectToString.Add(ObjectType.PosAuditItemPhoto, "PAP");
            ObjectToString.Add(ObjectType.PosMaterialItemImage, "PMI");
            ObjectToString.Add(ObjectType.User, "U");
            ObjectToString.Add(ObjectType.VehiclePhoto, "VP");

            foreach (var kvp in ObjectToString)
            {
                stringToObject.Add(kvp.Value, kvp.Key);
            }
        }

        private const char ExtensionSeparator = '.';
        private const char FilenamePartsSeparator = '_';
        /// <summary>
        /// These index the underscore-split filename pieces, while the public indexes below address
        /// the array GetFilenameParts returns.
        /// </summary>
        private const short UTCDateIndex = 1;
        private const short GuidIndex = 2;
        /// <summary>
        /// Its base-10 logarithm, 3, sets how many digits the GUID bucket is padded to.
        /// </summary>
        private const short ModuloSize = 1000;

        public const short PrefixIndex = 0;
        public const short YearIndex = 1;
        public const short MonthIndex = 2;
        public const short ModuloGuidIndex = 3;

        private static void CheckPrefix(string prefix)
        {
            if (!stringToObject.ContainsKey(prefix))
            {
                throw new ArgumentException(string.Format("Unsupported prefix: '{0}'", prefix));
            }
        }

        private static string GetFilenamePattern(ObjectType objectType)
        {
            if (objectType == ObjectType.WithoutPrefix)
            {
                // Placeholder {0} is skipped, so the result is yyyyMMdd_guid.ext with no leading
                // separator.
                return "{1}_{2}.{3}";
            }
            return "{0}_{1}_{2}.{3}";
        }

        private static string MockEmptyPrefixIfNeeded(string filename)
        {
            // Covering old requirements without prefix
            if (filename.Split(FilenamePartsSeparator).Length == 2)
            {
                filename = string.Format("{0}{1}", FilenamePartsSeparator, filename);
            }

            return filename;
        }

        public static string[] GetFilenameParts(string filename)
        {
            var parts = new string[4];

            // Everything after the first dot is discarded, including any dots inside the suffix.
            var trimmedFilename = filename.Split(ExtensionSeparator)[0];
            var fileDescriptorPieces = MockEmptyPrefixIfNeeded(trimmedFilename).Split(FilenamePartsSeparator);

            // The GUID is parsed before the prefix is checked, so a malformed GUID throws
            // FormatException first; fewer than three pieces throws IndexOutOfRangeException.
            var guid = Guid.Parse(fileDescriptorPieces[GuidIndex]);
            CheckPrefix(fileDescriptorPieces[PrefixIndex]);

            parts[PrefixIndex] = fileDescriptorPieces[PrefixIndex];
            // The date piece must have at least six characters, or Substring throws.
            parts[YearIndex] = fileDescriptorPieces[UTCDateIndex].Substring(0, 4);
            parts[MonthIndex] = fileDescriptorPieces[UTCDateIndex].Substring(4, 2);
            // The first four GUID bytes are read as a UInt32 and reduced modulo 1000, then padded
            // to three digits; 123456789 gives "789" and 5 gives "005".
            parts[ModuloGuidIndex] = (BitConverter.ToUInt32(guid.ToByteArray(), 0) % ModuloSize).ToString().PadLeft((int) Math.Log10(ModuloSize), '0');

            return parts;
        }

        public static string GetFilename(ObjectType objectType, string suffixWithoutDot)
        {
            // An enum value missing from the table throws KeyNotFoundException.
            var prefixStr = ObjectToString[objectType];
            var utcDateStr = DateTime.UtcNow.ToString("yyyyMMdd");

            // Using D format http://msdn.microsoft.com/en-us/library/97af8hh4.aspx
            var guidStr = Guid.NewGuid().ToString("D");

            return string.Format(GetFilenamePattern(objectType), prefixStr, utcDateStr, guidStr, suffixWithoutDot);
        }
    }
}
