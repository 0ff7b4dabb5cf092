/*
 * Chooses and builds the GenInfoDefinition subclass that matches a row's answer format.
 * CreateGenInfo reads GIT_ANS for the id and takes the text before the first colon as the type
 * prefix. It compares that prefix case-insensitively with the known prefixes and passes the id to
 * the matching subclass constructor, which loads the full row itself.
 */
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions
{
    internal class GenInfoDefinitionFactory
    {
        internal const string TypeSelectStatement =
            @"SELECT GIT_ANS from GenInfoT where GIT_ID = @gitId";

        internal GenInfoDefinition CreateGenInfo(int genInfoInternalId)
        {
            GenInfoDefinition result = null;

            // Costs one extra query before the subclass constructor runs its own.
            string type = DatabaseContext.Current.Database.ExecuteScalar<string>(
                TypeSelectStatement,true,
                new DbIntParameter("gitId", genInfoInternalId));
            // A format of "CBX:" followed by anything gives "CBX". A format with no colon is used
            // whole as the prefix.
            string typeName = type.Split(':')[0];

            if (CompareGeneralInfoTypes(typeName, "TXT"))
            {
                result = new GenInfoOfTypeTextDefinition(genInfoInternalId);
            }
            else if (CompareGeneralInfoTypes(typeName, "NUM"))
            {
                result = new GenInfoOfTypeDecimalDefinition(genInfoInternalId);
            }
            else if (CompareGeneralInfoTypes(typeName, "CBX"))
            {
                result = new GenInfoOfTypeManyFromManyDefinition(genInfoInternalId);
            }
            else if (CompareGeneralInfoTypes(typeName, "CMB") ||
                     CompareGeneralInfoTypes(typeName, "RDB"))
            {
                result = new GenInfoOfTypeOneFromManyDefinition(genInfoInternalId);
            }
            else if (CompareGeneralInfoTypes(typeName, "DAT"))
            {
                result = new GenInfoOfTypeDateDefinition(genInfoInternalId);
            }
            else if (CompareGeneralInfoTypes(typeName, "LOG"))
            {
                result = new GenInfoOfTypeLogicalDefinition(genInfoInternalId);
            }

            // Null when the prefix matches none of the listed types.
            return result;
        }

        private bool CompareGeneralInfoTypes(string generalInfoType, string comparedType)
        {
            // Ignores case under the current culture, so "txt" also matches "TXT".
            return generalInfoType.Equals(comparedType,
                System.StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
