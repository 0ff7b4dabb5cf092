/*
 * Checks that NetworkStorageHash file names split back into prefix, year, month and a bucket
 * derived from the GUID, and that a name with an unknown prefix is rejected.
 */
using System;
using Ixritec.NetworkStorageHashing;
using Xunit;

namespace Ixritec.NetworkStorageHashing.Tests
{
    public class NetworkStorageHashTests
    {
        [Fact]
        public void FileNameOfAnObjectTypeParsesBackToItsPrefixDateAndBucket()
        {
            var fileName = NetworkStorageHash.GetFilename(NetworkStorageHash.ObjectType.Photo, "jpeg");

            var parts = NetworkStorageHash.GetFilenameParts(fileName);

            // Year and month are compared with the current UTC date.
            var now = DateTime.UtcNow;
            Assert.Equal("PH", parts[NetworkStorageHash.PrefixIndex]);
            Assert.Equal(now.ToString("yyyy"), parts[NetworkStorageHash.YearIndex]);
            Assert.Equal(now.ToString("MM"), parts[NetworkStorageHash.MonthIndex]);
            // The GUID is the third underscore-separated part, before the extension.
            var guid = Guid.Parse(fileName.Split('_')[2].Split('.')[0]);
            // The bucket is the first four GUID bytes read as a UInt32, taken modulo 1000 and
            // written with three digits; for example, 1234567 gives "567".
            Assert.Equal((BitConverter.ToUInt32(guid.ToByteArray(), 0) % 1000).ToString("000"), parts[NetworkStorageHash.ModuloGuidIndex]);
        }

        [Fact]
        public void NameWithoutPrefixParsesToTheEmptyPrefix()
        {
            var fileName = NetworkStorageHash.GetFilename(NetworkStorageHash.ObjectType.WithoutPrefix, "xml");

            // A name built without a prefix parses to the empty string in the prefix slot.
            Assert.Equal(string.Empty, NetworkStorageHash.GetFilenameParts(fileName)[NetworkStorageHash.PrefixIndex]);
        }

        [Fact]
        public void UnsupportedPrefixIsRefused()
        {
            // XX is not a supported prefix, so parsing throws ArgumentException even though the
            // rest of the name is well formed.
            var fileName = "XX_20260101_" + Guid.NewGuid().ToString("D") + ".jpeg";

            Assert.Throws<ArgumentException>(() => NetworkStorageHash.GetFilenameParts(fileName));
        }
    }
}
