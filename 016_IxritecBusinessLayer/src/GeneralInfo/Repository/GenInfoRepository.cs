/*
 * Writes a collection's edited answers from TemporaryGenInfo back into GenInfo. Permanent rows are
 * found through the caller's refId and refId2, and temporary rows through the collection's RefId
 * and RefId2. Each statement also requires the definition to belong to the collection's reference
 * table. Temporary rows are tied to GenInfo rows by AnswerId, which Save fills in for each newly
 * inserted answer so that a later save updates that row instead of inserting another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.GeneralInfo.Repository
{
    class GenInfoRepository
    {
        /// <summary>
        /// Stores one new permanent answer under the caller's refId and refId2, not under the
        /// collection's temporary keys.
        /// </summary>
        private const string InsertNewGenInfoAnswerStatement =
            @"
         insert into GenInfo(
           GI_ID,
           GI_Ref,
           GI_Info,
           GIT_ID,
           GI_Ref2)
         values(
            @giId,
            @giRef,
            @giInfo,
            @gitId,
            @giRef2)";

        /// <summary>
        /// Copies each edited temporary answer onto the GenInfo row whose GI_ID matches that temp
        /// row's AnswerId. The EXISTS guard restricts the copy to non-null answers that differ from
        /// GI_Info. IS NOT compares with null awareness, so unchanged rows are not touched.
        /// </summary>
        private const string UpdateChangedGenInfoAnswerStatement =
            @"
         update GenInfo 
            set GI_Info = (select TemporaryGenInfo.Answer 
                                   from TemporaryGenInfo
                                        join GenInfoT
                                          on GenInfoT.GIT_ID = TemporaryGenInfo.GenInfoId
                                         and GenInfoT.GIT_RefTab = @refTab
                                   where TemporaryGenInfo.AnswerId is not null
                                     AND TemporaryGenInfo.ReferenceId = @tmpRef
                                     AND (  TemporaryGenInfo.ReferenceId2 = @tmpRef2 
                                          OR (   TemporaryGenInfo.ReferenceId2 is null 
                                              AND @tmpRef2 is null))
                                       AND TemporaryGenInfo.AnswerId = GenInfo.GI_ID)
            where GenInfo.GI_Ref = @ref
               AND exists(select 1
                            from GenInfoT
                           where GenInfoT.GIT_ID = GenInfo.GIT_ID
                             and GenInfoT.GIT_RefTab = @refTab)
               AND (  GenInfo.GI_Ref2 = @ref2 
                  OR (   GenInfo.GI_Ref2 is null 
                     AND @ref2 is null))
            AND EXISTS (select TemporaryGenInfo.Answer 
                        from TemporaryGenInfo
                            join GenInfoT
                              on GenInfoT.GIT_ID = TemporaryGenInfo.GenInfoId
                             and GenInfoT.GIT_RefTab = @refTab
                        where TemporaryGenInfo.AnswerId is not null
                          AND TemporaryGenInfo.ReferenceId = @tmpRef
                          AND (  TemporaryGenInfo.ReferenceId2 = @tmpRef2 
                               OR (   TemporaryGenInfo.ReferenceId2 is null 
                                   AND @tmpRef2 is null))
                           AND TemporaryGenInfo.AnswerId = GenInfo.GI_ID
                              AND TemporaryGenInfo.Answer is not null
                           AND TemporaryGenInfo.Answer is not GenInfo.GI_Info)";

        /// <summary>
        /// Removes a permanent answer when the temp row holding its GI_ID as AnswerId has a null
        /// Answer. Each ref2 test counts two nulls as equal, so records without a second reference
        /// still match.
        /// </summary>
        private const string DeleteRemovedGenInfoAnswerStatement =
            @"
         delete from GenInfo
            where GenInfo.GI_Ref = @ref
               AND exists(select 1
                            from GenInfoT
                           where GenInfoT.GIT_ID = GenInfo.GIT_ID
                             and GenInfoT.GIT_RefTab = @refTab)
               AND (  GenInfo.GI_Ref2 = @ref2 
                  OR (   GenInfo.GI_Ref2 is null 
                     AND @ref2 is null))
               AND EXISTS (select TemporaryGenInfo.AnswerId 
                           from TemporaryGenInfo
                                join GenInfoT
                                  on GenInfoT.GIT_ID = TemporaryGenInfo.GenInfoId
                                 and GenInfoT.GIT_RefTab = @refTab
                           where GenInfo.GI_ID = TemporaryGenInfo.AnswerId
                             AND TemporaryGenInfo.ReferenceId = @tmpRef
                             AND (  TemporaryGenInfo.ReferenceId2 = @tmpRef2 
                                  OR (   TemporaryGenInfo.ReferenceId2 is null 
                                      AND @tmpRef2 is null))
                              AND TemporaryGenInfo.Answer is null)";

        /// <summary>
        /// Drops the cleared temp rows that are linked to an AnswerId. It must run after the
        /// GenInfo delete, which finds its targets through these rows.
        /// </summary>
        private const string DeleteRemovedTemporaryGenInfoAnswerStatement =
            @"
         delete from TemporaryGenInfo
            where TemporaryGenInfo.ReferenceId = @tmpRef
               AND exists(select 1
                            from GenInfoT
                           where GenInfoT.GIT_ID = TemporaryGenInfo.GenInfoId
                             and GenInfoT.GIT_RefTab = @refTab)
               AND (  TemporaryGenInfo.ReferenceId2 = @tmpRef2 
                  OR (   TemporaryGenInfo.ReferenceId2 is null 
                     AND @tmpRef2 is null))
               AND TemporaryGenInfo.AnswerId is not null
                  AND TemporaryGenInfo.Answer is null";

        /// <summary>
        /// Writes a newly generated GI_ID into every temp row for that definition and reference,
        /// linking them to the permanent row.
        /// </summary>
        private const string UpdateGenInfoAnswerIdStatement =
            @"
         update TemporaryGenInfo 
            set AnswerId = @giId                
            where TemporaryGenInfo.ReferenceId = @giRef
               AND exists(select 1
                            from GenInfoT
                           where GenInfoT.GIT_ID = TemporaryGenInfo.GenInfoId
                             and GenInfoT.GIT_RefTab = @refTab)
               AND (  TemporaryGenInfo.ReferenceId2 = @giRef2 
                  OR (   TemporaryGenInfo.ReferenceId2 is null 
                     AND @giRef2 is null))
               AND TemporaryGenInfo.GenInfoId = @gitId";


        /// <summary>
        /// Does nothing for a null collection. Otherwise it validates, deletes cleared answers,
        /// prunes the temp rows, updates changed answers and inserts new ones, in that order.
        /// </summary>
        internal void Save(GenInfoCollection genInfoCollection, string refId, string refId2, User user)
        {
            if (genInfoCollection != null)
            {
                // Ignores the current filters so that filtered-out items are also validated and
                // saved.
                List<GenInfo> genInfo = genInfoCollection
                    .GetItemsIgnoringCurrentFilters()
                    .ToList();

                // Validates only items whose raw answer differs from the original. A single
                // failure throws InvalidOperationException before any statement runs.
                GenInfo invalid = genInfo
                    .FirstOrDefault(x => x.RawAnswer != x.OriginalRawAnswer && !x.Validate());

                if (invalid != null) throw new InvalidOperationException();

                DatabaseContext.Current.Database.ExecuteNonQuery(
                    DeleteRemovedGenInfoAnswerStatement,
                    false,
                    new DbIntParameter("refTab", (int)genInfoCollection.Reference),
                    new DbStringParameter("ref", refId),
                    new DbStringParameter("ref2", refId2),
                    new DbStringParameter("tmpRef", genInfoCollection.RefId),
                    new DbStringParameter("tmpRef2", genInfoCollection.RefId2));

                DatabaseContext.Current.Database.ExecuteNonQuery(
                   DeleteRemovedTemporaryGenInfoAnswerStatement,
                   false,
                   new DbIntParameter("refTab", (int)genInfoCollection.Reference),
                   new DbStringParameter("tmpRef", genInfoCollection.RefId),
                   new DbStringParameter("tmpRef2", genInfoCollection.RefId2));

                // Affects only rows that already exist in GenInfo. New answers have no GI_ID yet,
                // so the loop below inserts them.
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    UpdateChangedGenInfoAnswerStatement,
                    false,
                    new DbIntParameter("refTab", (int)genInfoCollection.Reference),
                    new DbStringParameter("ref", refId),
                    new DbStringParameter("ref2", refId2),
                    new DbStringParameter("tmpRef", genInfoCollection.RefId),
                    new DbStringParameter("tmpRef2", genInfoCollection.RefId2));

                // Ids come from the user's device, with one GenerateTabId call for each inserted
                // answer.
                DatabaseIdGenerator databaseIdGenerator = new DatabaseIdGenerator(user.Device);

                foreach (GenInfo genInfoObject in genInfo)
                {
                    // Example: an item with AnswerId null and RawAnswer "5" gets a fresh id, a
                    // GenInfo row, a linked temp row and that AnswerId.
                    if (!genInfoObject.AnswerId.HasValue
                        && genInfoObject.RawAnswer != null)
                    {
                        int genInfoId = databaseIdGenerator.GenerateTabId(DatabaseTable.GenInfo);

                        DatabaseContext.Current.Database.ExecuteNonQuery(
                            InsertNewGenInfoAnswerStatement,
                            false,
                            new DbIntParameter("giId", genInfoId),
                            new DbIntParameter("gitId", genInfoObject.GenInfoInternalId),
                            new DbStringParameter("giInfo", genInfoObject.RawAnswer),
                            new DbStringParameter("giRef", refId),
                            new DbStringParameter("giRef2", refId2));

                        // Finds the temp rows through the item's own RefId and RefId2, whereas the
                        // earlier statements use the collection's.
                        DatabaseContext.Current.Database.ExecuteNonQuery(
                            UpdateGenInfoAnswerIdStatement,
                            true,
                            new DbIntParameter("refTab", (int) genInfoCollection.Reference),
                            new DbStringParameter("giRef", genInfoObject.RefId),
                            new DbStringParameter("giRef2", genInfoObject.RefId2),
                            new DbIntParameter("gitId", genInfoObject.GenInfoInternalId),
                            new DbIntParameter("giId", genInfoId));

                        genInfoObject.AnswerId = genInfoId;
                    }
                    else if (genInfoObject.AnswerId.HasValue
                        && genInfoObject.RawAnswer == null)
                    {
                        genInfoObject.AnswerId = null;
                    }
                }
            }
        }
    }
}
