/*
 * Collection of general-info definitions for one reference kind and sales team. The base
 * collection gets the key column and table, plus a filter that keeps only supported answer-format
 * prefixes, the given reference table and the ids listed for the team in GenInfoTST. Load builds
 * each definition through the factory.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions
{
    public class GenInfoDefinitionCollection : BusinessObjectCollection<int, GenInfoDefinition>
    {
        /// <summary>
        /// Lists the same prefixes that GenInfoDefinitionFactory maps to a subclass, so every row
        /// that passes this filter gets a concrete definition.
        /// </summary>
        private const string SupportedTypesCondition = @"AND (GIT_ANS like 'TXT%' OR GIT_ANS like 'NUM%' OR GIT_ANS like 'CBX%' OR GIT_ANS like 'RDB%' OR GIT_ANS like 'CMB%' OR GIT_ANS like 'DAT%' OR GIT_ANS like 'LOG%')";

        private readonly GenInfoDefinitionFactory _genInfoDefinitionFactory; 

        internal GenInfoDefinitionCollection(GenInfoReference reference, int salesTeamId) :
            base("GenInfoT.GIT_ID", "GenInfoT", SupportedTypesCondition + @" AND GIT_RefTab = @refTab"
                + @" AND GenInfoT.GIT_ID in (select GIT_ID from GenInfoTST where ST_ID = @stId)",
            new DbIntParameter("refTab", (int)reference),
            new DbIntParameter("stId", salesTeamId))
        {
            _genInfoDefinitionFactory = new GenInfoDefinitionFactory();
        }

        
        public GenInfoDefinition GetGenInfoDefinition(int genInfoDefinitionInternalId)
        {
            return GetObjectByInternalId(genInfoDefinitionInternalId);
        }

        public GenInfoDefinition GetGenInfoAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// The base collection calls this with an internal id, and the factory then picks the
        /// subclass.
        /// </summary>
        protected override GenInfoDefinition Load(int internalId)
        {

            return _genInfoDefinitionFactory.CreateGenInfo(internalId);
        }
    }
}
