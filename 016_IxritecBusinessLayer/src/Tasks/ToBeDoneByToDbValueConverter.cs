/*
 * Maps UserGroupAssignmentType values to and from their stored text in both directions. The
 * dictionary is the one table both methods read, so adding a pair extends both conversions.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Tasks
{
    internal class ToBeDoneByToDbValueConverter
    {
        private const string Anyone = "Anyone";
        private const string Everyone = "Everyone";

        private static readonly Dictionary<UserGroupAssignmentType, string> Items = new Dictionary<UserGroupAssignmentType, string>
                                                                                        {
                                                                                            { UserGroupAssignmentType.Anyone, Anyone },
                                                                                            { UserGroupAssignmentType.Everyone, Everyone }
                                                                                        };

        /// <summary>
        /// Throws KeyNotFoundException for any enum value other than Anyone and Everyone, since the
        /// dictionary holds only those two.
        /// </summary>
        internal string Convert(UserGroupAssignmentType accessLevel)
        {
            return Items[accessLevel];
        }

        /// <summary>
        /// Matches case-insensitively and falls back to Everyone: "ANYONE" gives Anyone, while null
        /// or an unknown text such as "Someone" gives Everyone.
        /// </summary>
        internal UserGroupAssignmentType Convert(string rawToBeDoneBy)
        {
            var result = UserGroupAssignmentType.Everyone;
            if (Items.Any(x => string.Compare(rawToBeDoneBy, x.Value, System.StringComparison.OrdinalIgnoreCase) == 0))
            {
                result = Items.First(x => string.Compare(rawToBeDoneBy, x.Value, System.StringComparison.OrdinalIgnoreCase) == 0).Key;
            }
            return result;
        }
    }
}
