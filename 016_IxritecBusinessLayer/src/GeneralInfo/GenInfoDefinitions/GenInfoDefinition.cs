/*
 * Abstract base for a general-info definition built from one GenInfoT row. The constructor runs a
 * single-row query by internal id, throws RecordNotFoundException when no row comes back, and
 * copies the columns into its properties. Subclasses add only their Type and whatever they derive
 * from the protected AnswerFormat, using the lazily created GenInfoFactory. The static GetIfExists
 * finds an internal id by type name without building an object.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions
{
    public abstract class GenInfoDefinition
    {
        /// <summary>
        /// The id is bound as a parameter, and limit 1 keeps the read to a single row.
        /// </summary>
        private const string SqlStatement = 
            @"
         select GenInfoT.GIT_ID as GenInfoInternalId,
                GenInfoT.GIT_RealID as Id,
                GenInfoT.GIT_Typ as Name,
                GenInfoT.GIT_Desc as Description,
                GenInfoT.GIT_Ans as AnswerFormat,
                GenInfoT.GIT_Group as GenInfoGroup
         from GenInfoT as GenInfoT
         where GenInfoT.GIT_ID = @gitId  limit 1";

        private readonly Lazy<GenInfoFactory> _genInfoFactory;

        public abstract GenInfoType Type { get; }

        protected GenInfoDefinition(int genInfoInternalId)
        {
            using (DbDataReaderRow readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                SqlStatement, 
                true,
                new DbIntParameter("gitId", genInfoInternalId)))
            {
                // A missing id ends construction with an exception, so no half-filled definition
                // is ever returned.
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(readerRow);
            }

            // Assigned after the row is read, so FillFieldsFromDataReader cannot use the factory,
            // but subclass constructors can, because they run after this base constructor
            // finishes.
            _genInfoFactory = new Lazy<GenInfoFactory>(() => new GenInfoFactory());
        }

        public int GenInfoInternalId { get; internal set; }

        public string Id { get; internal set; }

        public string Group { get; internal set; }

        public string Description { get; internal set; }

        public string Name { get; internal set; }

        private const string GetGenInfoIfExistsStatement =
            @"
         SELECT GenInfoT.GIT_ID as InternalId
           FROM GenInfoT 
          WHERE GIT_TYP = @gitType
       ORDER BY GenInfoT.GIT_Group asc, GenInfoT.GIT_Desc asc limit 1";

        /// <summary>
        /// Returns the GIT_ID of the first row whose GIT_TYP equals gitType, ordered by group and
        /// then by description, or null when no row matches.
        /// </summary>
        internal static int? GetIfExists(string gitType)
        {
            int? result = null;

            using (DbDataReaderRow readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                GetGenInfoIfExistsStatement,
                true,
                new DbStringParameter("gitType", gitType)))
            {
                if (readerRow != null)
                {
                    result = readerRow.GetIntValue("InternalId");
                }
            }

            return result;
        }

        private void FillFieldsFromDataReader(DbDataReaderRow newReaderRow)
        {
            // A null column keeps the current value, which is 0 during construction.
            GenInfoInternalId = newReaderRow.GetIntValue("GenInfoInternalId") ?? GenInfoInternalId;
            Id = newReaderRow.GetStringValue("Id");
            Name = newReaderRow.GetStringValue("Name");
            Description = newReaderRow.GetStringValue("Description");
            Group = newReaderRow.GetStringValue("GenInfoGroup");
            AnswerFormat = newReaderRow.GetStringValue("AnswerFormat");
        }

        internal GenInfoFactory GenInfoFactory
        {
            get { return _genInfoFactory.Value; }
        }

        protected string AnswerFormat { get; set; }
    }
}
