/*
 * Maps each import photo status to the integer stored in the database and back, using one static
 * table of five pairs running from New as 1 up to Saved as 5.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class ImportPhotoStatusToDbValueConverter
    {
        internal int Convert(ImportPhotoStatus status)
        {
            // A status absent from the table throws KeyNotFoundException.
            return Items[status];
        }

        internal ImportPhotoStatus Convert(int status)
        {
            // Reverse lookup by a linear scan over the pairs, so 3 gives Analyzed; an integer
            // outside 1 to 5 makes First throw InvalidOperationException.
            return Items.First(x => status == x.Value).Key;
        }

        private static readonly Dictionary<ImportPhotoStatus, int> Items = new Dictionary<ImportPhotoStatus, int>
                                                                           {
                                                                               { ImportPhotoStatus.New, 1 },
                                                                               { ImportPhotoStatus.Uploaded, 2 },
                                                                               { ImportPhotoStatus.Analyzed, 3 },
                                                                               { ImportPhotoStatus.Imported, 4 },
                                                                               { ImportPhotoStatus.Saved, 5 },
                                                                           };
    }
}
