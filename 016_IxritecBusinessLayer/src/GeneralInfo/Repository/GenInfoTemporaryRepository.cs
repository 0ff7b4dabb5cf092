/*
 * Keeps the TemporaryGenInfo working copy of answers for one reference. Each Init method deletes
 * that reference's temp rows of the given kind and then copies the matching GenInfo rows in,
 * picking the second-reference filter by putting a condition into a macro in both statements. The
 * single-answer methods edit rows keyed by reference, second reference and definition id.
 * GenInfoRepository.Save later writes these rows back to GenInfo.
 */
using System;
using Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.GeneralInfo.Repository
{
    class GenInfoTemporaryRepository
    {
        /// <summary>
        /// Replaced as text, only by one of the three Ref2 constants, because a filter such as "is
        /// null" cannot be passed as a parameter.
        /// </summary>
        private const string Ref2ConditionMacro = "%%REF2CONDITION%%";

        /// <summary>
        /// Copies GI_ID into AnswerId, so rows loaded here count as existing answers when Save
        /// runs.
        /// </summary>
        private const string InitGenInfoStatement =
            @"
         insert into TemporaryGenInfo(
           AnswerId,
           ReferenceId,
           Answer,
           GenInfoId,
           ReferenceId2)
         select
            GenInfo.GI_ID,
            GenInfo.GI_Ref,
            GenInfo.GI_Info,
            GenInfo.GIT_ID,
            GenInfo.GI_Ref2
         from GenInfo
         where GenInfo.GI_Ref = @ref 
           AND exists(select 1
                        from GenInfoT
                       where GenInfoT.GIT_ID = GenInfo.GIT_ID
                         and GenInfoT.GIT_RefTab = @refTab)
           AND ( GenInfo.GI_Ref2 %%REF2CONDITION%%)";

        /// <summary>
        /// A null or empty refId2 selects rows with no second reference, and a non-empty one is
        /// matched exactly. The "all" filter takes every non-null second reference. Only the exact
        /// match needs the ref2 parameter.
        /// </summary>
        private const string Ref2NullDefaultCondition = " is null ";
        private const string Ref2NonNullDefaultCondition = " = @ref2 ";
        private const string Ref2NonNullAllCondition = " is not null ";

        /// <summary>
        /// Clears these temp rows first so that reloading does not duplicate them.
        /// </summary>
        private const string DeleteTemporaryGenInfoObjectAnswersStatement =
            @"
         delete from TemporaryGenInfo
         where TemporaryGenInfo.ReferenceId = @ref 
           AND exists(select 1
                        from GenInfoT
                       where GenInfoT.GIT_ID = TemporaryGenInfo.GenInfoId
                         and GenInfoT.GIT_RefTab = @refTab)
           AND ( TemporaryGenInfo.ReferenceId2 %%REF2CONDITION%% )";


        private const string InsertGenInfoAnswerStatement =
            @"
         insert into TemporaryGenInfo
                (AnswerId,
                 ReferenceId,
                 Answer,
                 GenInfoId,
                 ReferenceId2)
                values
                (@giId,
                 @giRef,
                 @giInfo,
                 @gitId,
                 @giRef2)";

        /// <summary>
        /// Null equals null for the second reference. The update changes every temp row for that
        /// definition, whether or not it has an AnswerId.
        /// </summary>
        private const string UpdateGenInfoAnswerStatement =
            @"
         update TemporaryGenInfo 
            set Answer = @answer 
            where TemporaryGenInfo.ReferenceId = @ref
               AND TemporaryGenInfo.GenInfoId = @genInfoInternalId
                 AND (  TemporaryGenInfo.ReferenceId2 = @ref2 
                   OR (   TemporaryGenInfo.ReferenceId2 is null 
                     AND @ref2 is null))";

        private const string DeleteGenInfoAnswerStatement =
            @"
         delete from TemporaryGenInfo
            where TemporaryGenInfo.ReferenceId = @ref
               AND TemporaryGenInfo.GenInfoId = @genInfoInternalId
                  AND (  TemporaryGenInfo.ReferenceId2 = @ref2 
                     OR (   TemporaryGenInfo.ReferenceId2 is null 
                        AND @ref2 is null))";

       
        /// <summary>
        /// Reloads the temp rows of one record, and adds the ref2 parameter only when its filter
        /// uses it.
        /// </summary>
        internal void InitTemporaryTable(string refId, string refId2, GenInfoReference reference)
        {
            if (String.IsNullOrEmpty(refId2))
            {
                InitTemporaryTable(
                    Ref2NullDefaultCondition,
                    new DbStringParameter("ref", refId),
                    new DbIntParameter("refTab", (int) reference));
            }
            else
            {
                InitTemporaryTable(
                    Ref2NonNullDefaultCondition,
                    new DbStringParameter("ref", refId),
                    new DbStringParameter("ref2", refId2),
                    new DbIntParameter("refTab", (int) reference));
            }
        }

        /// <summary>
        /// Loads answers for every non-null second reference under refId. Rows with a null second
        /// reference are left out.
        /// </summary>
        internal void InitTemporaryTableForAllRef2(string refId, GenInfoReference reference)
        {
            InitTemporaryTable(
                Ref2NonNullAllCondition,
                new DbStringParameter("ref", refId),
                new DbIntParameter("refTab", (int) reference)); 
        }

        /// <summary>
        /// Deletes and then inserts, passing the same parameter array and filter to both
        /// statements.
        /// </summary>
        private void InitTemporaryTable(string refId2Select, params DbParameter[] parameters)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteTemporaryGenInfoObjectAnswersStatement
                    .Replace(Ref2ConditionMacro, refId2Select), false, parameters);

            DatabaseContext.Current.Database.ExecuteNonQuery(
                InitGenInfoStatement
                    .Replace(Ref2ConditionMacro, refId2Select), false, parameters);
        }

        /// <summary>
        /// AnswerId may be null for an answer that is not yet in GenInfo. Save inserts such an
        /// answer and fills in the id.
        /// </summary>
        internal void InsertGenInfoAnswer(GenInfo genInfo)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                InsertGenInfoAnswerStatement,
                true,
                new DbIntParameter("giId", genInfo.AnswerId),
                new DbStringParameter("giRef", genInfo.RefId),
                new DbStringParameter("giRef2", genInfo.RefId2),
                new DbStringParameter("giInfo", genInfo.RawAnswer),
                new DbIntParameter("gitId", genInfo.GenInfoInternalId));
        }

        internal void UpdateGenInfoAnswer(GenInfo genInfo)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                UpdateGenInfoAnswerStatement,
                true,
                new DbStringParameter("answer", genInfo.RawAnswer),
                new DbStringParameter("ref", genInfo.RefId),
                new DbStringParameter("ref2", genInfo.RefId2),
                new DbIntParameter("genInfoInternalId", genInfo.GenInfoInternalId));
        }

        internal void DeleteGenInfoAnswer(GenInfo genInfo)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                DeleteGenInfoAnswerStatement,
                true,
                new DbStringParameter("ref", genInfo.RefId),
                new DbStringParameter("ref2", genInfo.RefId2),
                new DbIntParameter("genInfoInternalId", genInfo.GenInfoInternalId));
        }
    }
}
