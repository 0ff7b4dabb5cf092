using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Holds the SQL pieces and parameters that are handed over together when a question is
    /// initialised.
    /// </summary>
    internal class InitializationQuestionData
    {
        internal InitializationQuestionData(string statement, string additionalWhereStatement, List<DbParameter> parameters)
        {
            Statement = statement;
            AdditionalWhereStatement = additionalWhereStatement;
            Parameters = parameters;
        }
        #region Properties

        /// <summary>
        /// Main SQL statement; AdditionalWhereStatement is kept separately so it can be appended as
        /// a filter.
        /// </summary>
        public string Statement { get; private set; }

        /// <summary>
        /// Contain a part of the SQL where statement.
        /// </summary>
        public string AdditionalWhereStatement { get; private set; }

        /// <summary>
        /// Contain all parameters that can be addressed.
        /// </summary>
        public List<DbParameter> Parameters { get; private set; }
        #endregion
    }

}
