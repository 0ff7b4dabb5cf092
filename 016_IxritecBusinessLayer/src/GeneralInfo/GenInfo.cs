using System;
using Ixritec.BusinessLayer.GeneralInfo.Repository;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.GeneralInfo
{
    /// <summary>
    /// Base class for one general information question answered for one record (RefId, RefId2).
    /// An editable question reads and stages its answer in TemporaryGenInfo, which
    /// GenInfoRepository.Save later writes to GenInfo; a read-only question reads GenInfo itself.
    /// </summary>
    public abstract class GenInfo
    {
        private const string DefinitionStatement =
            @"
         select GenInfoT.GIT_Desc as Description,
                GenInfoT.GIT_Ans as AnswerFormat,
                GenInfoT.GIT_Group as GenInfoGroup
         from GenInfoT
         where GenInfoT.GIT_ID = @gitId limit 1";

        private const string TemporaryAnswerStatement =
            @"
         select TemporaryGenInfo.Answer as Answer,
                TemporaryGenInfo.AnswerId as AnswerId
         from TemporaryGenInfo
         where TemporaryGenInfo.GenInfoId = @gitId
           AND TemporaryGenInfo.ReferenceId = @ref
           AND (  TemporaryGenInfo.ReferenceId2 = @ref2
               OR (   TemporaryGenInfo.ReferenceId2 is null
                  AND @ref2 is null)) limit 1";

        private const string AnswerStatement =
            @"
         select GenInfo.GI_Info as Answer,
                GenInfo.GI_ID as AnswerId
         from GenInfo
         where GenInfo.GIT_ID = @gitId
           AND GenInfo.GI_Ref = @ref
           AND (  GenInfo.GI_Ref2 = @ref2
               OR (   GenInfo.GI_Ref2 is null
                  AND @ref2 is null)) limit 1";

        private readonly Action _actionAfterExecute;
        private readonly Lazy<GenInfoFactory> _genInfoFactory;
        private readonly Lazy<GenInfoTemporaryRepository> _genInfoTemporaryRepository;

        /// <summary>
        /// Throws RecordNotFoundException when no GenInfoT row has this ID. A question without a
        /// stored answer starts with a null RawAnswer and AnswerId.
        /// </summary>
        protected GenInfo(int genInfoInternalId, string refId, string refId2, Action actionAfterExecute, bool allReadOnly)
        {
            GenInfoInternalId = genInfoInternalId;
            RefId = refId;
            RefId2 = refId2;
            IsReadOnly = allReadOnly;
            _actionAfterExecute = actionAfterExecute;
            _genInfoFactory = new Lazy<GenInfoFactory>(() => new GenInfoFactory());
            _genInfoTemporaryRepository = new Lazy<GenInfoTemporaryRepository>(() => new GenInfoTemporaryRepository());

            using (DbDataReaderRow readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                DefinitionStatement,
                true,
                new DbIntParameter("gitId", genInfoInternalId)))
            {
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                Description = readerRow.GetStringValue("Description");
                Group = readerRow.GetStringValue("GenInfoGroup");
                AnswerFormat = readerRow.GetStringValue("AnswerFormat");
            }

            using (DbDataReaderRow readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                allReadOnly ? AnswerStatement : TemporaryAnswerStatement,
                true,
                new DbIntParameter("gitId", genInfoInternalId),
                new DbStringParameter("ref", refId),
                new DbStringParameter("ref2", refId2)))
            {
                if (readerRow != null)
                {
                    // Not trimmed, so a text answer reads back exactly as it was saved.
                    RawAnswer = readerRow.GetStringValue("Answer", false);
                    AnswerId = readerRow.GetIntValue("AnswerId");
                }
            }

            OriginalRawAnswer = RawAnswer;
        }

        public int GenInfoInternalId { get; private set; }

        public string RefId { get; private set; }

        public string RefId2 { get; private set; }

        public string Description { get; private set; }

        public string Group { get; private set; }

        public bool IsReadOnly { get; private set; }

        public abstract GenInfoType Type { get; }

        public abstract bool IsAnswered { get; }

        /// <summary>
        /// The GenInfo row that holds this answer, or null while the answer exists only in
        /// TemporaryGenInfo.
        /// </summary>
        internal int? AnswerId { get; set; }

        internal string RawAnswer { get; private set; }

        /// <summary>
        /// The answer as it was loaded, so Save can tell which answers were changed.
        /// </summary>
        internal string OriginalRawAnswer { get; private set; }

        internal GenInfoFactory GenInfoFactory => _genInfoFactory.Value;

        protected string AnswerFormat { get; private set; }

        /// <summary>
        /// Clears the stored answer. The typed Answer of the subclass is not reset, so the object
        /// should not be read afterwards.
        /// </summary>
        public void ClearAnswer()
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            if (RawAnswer != null)
            {
                SetRawAnswer(null);
                Save(false);
            }
        }

        /// <summary>
        /// Every answer counts as valid unless the subclass checks its format.
        /// </summary>
        internal virtual bool Validate() => true;

        protected void SetRawAnswer(string rawAnswer)
        {
            RawAnswer = rawAnswer;
        }

        /// <summary>
        /// Stages RawAnswer in TemporaryGenInfo. A staged row is inserted for a new answer and
        /// updated otherwise; a cleared answer that GenInfo never held is deleted, while one with
        /// an AnswerId stays staged as null so that Save removes it from GenInfo.
        /// </summary>
        protected void Save(bool saveAsInsert)
        {
            if (saveAsInsert && !AnswerId.HasValue)
            {
                if (RawAnswer != null)
                {
                    _genInfoTemporaryRepository.Value.InsertGenInfoAnswer(this);
                }
            }
            else if (RawAnswer == null && !AnswerId.HasValue)
            {
                _genInfoTemporaryRepository.Value.DeleteGenInfoAnswer(this);
            }
            else
            {
                _genInfoTemporaryRepository.Value.UpdateGenInfoAnswer(this);
            }

            _actionAfterExecute?.Invoke();
        }
    }
}
