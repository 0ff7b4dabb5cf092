/*
 * Loads one territory row by id, together with its primary user id, its parent id and its
 * dot-separated id path, and exposes them as a read-only object. The constructor runs the query
 * and hands the row to FillFieldsFromDataReader. The primary user, the parent territory and the
 * subterritory collection are each wrapped in Lazy. Each is therefore fetched from the database
 * only on first access and then kept for the life of the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Territories
{
    public class Territory
    {
        private const string TerritoryStatement =
            @"
         select Territory.TER_ID as TerritoryInternalId,
                Territory.TER_NAME as TerritoryName,
                Territory.TER_IDPath as Predecesors,
                Territory.TER_Super_ID as ParenTerritoryId,
                UserPrimaryTerritoriesView.USR_ID as UserInternalId
         from Territory
            left outer join UserPrimaryTerritoriesView
               on UserPrimaryTerritoriesView.TER_ID = Territory.TER_ID
         where Territory.TER_ID = @ter_id limit 1";

        private const string CheckTerritoryStatement =
            @"
         select 1
         from Territory
         where ter_id = @ter_id";

        private Lazy<Users.User> _primaryUser;
        private Lazy<Territory> _parentTerritory;

        private readonly Lazy<TerritoryCollection> _territoryCollection;

        private List<int> _predecesors;

        internal Territory(int territoryInternalId)
        {
            var database = DatabaseContext.Current.Database;

            TerritoryInternalId = territoryInternalId;

            using (var dataReader = database.ExecuteQueryTopOne(TerritoryStatement, true,
                new DbIntParameter("ter_id", TerritoryInternalId)))
            {
                // ExecuteQueryTopOne yields null when no row matches the id, so an unknown id ends
                // construction with RecordNotFoundException rather than a half-filled object.
                if (dataReader == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(dataReader);
            }

            // Subterritories are the rows whose TER_Super_ID equals this id, so they are direct
            // children only, not the whole subtree.
            _territoryCollection = new Lazy<TerritoryCollection>(() => new TerritoryCollection(this));
        }

        public int TerritoryInternalId { get; private set; }

        public string Name { get; private set; }

        public Users.User PrimaryUser => _primaryUser.Value;

        public Territory ParentTerritory => _parentTerritory.Value;

        public List<int> HierarchyPath { get; private set; }

        public TerritoryCollection Subterritories => _territoryCollection.Value;

        /// <summary>
        /// Tests against every ancestor in the id path, not only the direct parent; the territory's
        /// own id has been removed, so a territory never counts as its own parent.
        /// </summary>
        public bool HasParent(Territory parent)
        {
            return _predecesors.Contains(parent.TerritoryInternalId);
        }

        private bool CheckIfExists(int territoryInternalId)
        {
            using (var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                CheckTerritoryStatement, true,
                new DbIntParameter("ter_id", territoryInternalId)))
            {
                return dataReader != null;
            }
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            TerritoryInternalId = dataReaderRow.GetIntValue("TerritoryInternalId") ?? 0;
            Name = dataReaderRow.GetStringValue("TerritoryName", true);

            var userId = dataReaderRow.GetIntValue("UserInternalId");
            _primaryUser =
                new Lazy<Users.User>(() => userId.HasValue ? new Users.User(userId.Value) : (Users.User)null);

            var parentTerritoryId = dataReaderRow.GetIntValue("ParenTerritoryId");
            // The existence check means a parent id that points at no row gives a null
            // ParentTerritory instead of the exception the constructor would throw.
            _parentTerritory = new Lazy<Territory>(() =>
                parentTerritoryId.HasValue && CheckIfExists(parentTerritoryId.Value)
                    ? new Territory(parentTerritoryId.Value)
                    : null);

            string hierarchyPath = dataReaderRow.GetStringValue("Predecesors", true);

            // Example: a path of "1.5.12" for territory 12 gives HierarchyPath [1, 5, 12] and
            // _predecesors [1, 5]; empty segments from leading, trailing or doubled dots are
            // dropped.
            _predecesors = hierarchyPath
                .Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(int.Parse)
                .ToList();
            HierarchyPath = _predecesors.ToList();
            _predecesors.Remove(TerritoryInternalId);
        }
    }
}
