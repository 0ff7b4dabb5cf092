/*
 * Widens the base full-text search for customers with a LIKE match on six customer columns.
 * GetFilter builds a condition that keeps rows whose key is in the union of both id lists, and
 * returns it with the one LIKE parameter it needs.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    using DbWrappers;
    using System;
    using System.Collections.Generic;

    internal class FullTextSearchCustomer : FullTextSearchTable
    {
        private const string CustomerSearchTextLikeStatement = @"
         select CustomerFT.CUS_ID 
           from Customer as CustomerFT 
	       where CustomerFT.CUS_RealID like @searchTextForLike ESCAPE '^'
             or CustomerFT.CUS_REGCODE like @searchTextForLike ESCAPE '^'
             or CustomerFT.CUS_Name like @searchTextForLike ESCAPE '^'
             or CustomerFT.CUS_Name2 like @searchTextForLike ESCAPE '^'
             or CustomerFT.CUS_Name3 like @searchTextForLike ESCAPE '^'
             or CustomerFT.CUS_Name4 like @searchTextForLike ESCAPE '^'";

        public FullTextSearchCustomer() : base("FullTextSearchCustomer") { }

        /// <summary>
        /// The condition starts with " and " so it can follow conditions already in a where clause.
        /// The parameter list filled by GetFilterCondition travels inside the Filter.
        /// </summary>
        internal override Filter GetFilter(string searchText, string primaryKeyField)
        {
            var parameters = new List<DbParameter>();
            return new Filter(" and " + GetFilterCondition(searchText, primaryKeyField, parameters), parameters.ToArray());
        }

        private string GetFilterCondition(string searchText, string primaryKeyField, List<DbParameter> parameters)
        {
            var fullTextSearchStatement = GetFilterFullTextSearchStatement(searchText);
            var searchTextForLike = TransformSearchTextForLike(searchText);
            // union merges the base statement's ids with the LIKE ids and drops duplicates, so a
            // customer found by both searches counts once.
            fullTextSearchStatement = String.Format("{0} union {1}", fullTextSearchStatement, CustomerSearchTextLikeStatement);
            // The surrounding % signs match the text anywhere in a column. For example, search
            // text "10%" becomes "%10^%%", which finds the literal "10%".
            parameters.Add(new DbStringParameter("@searchTextForLike", "%" + searchTextForLike + "%"));
            return primaryKeyField + " in (" + fullTextSearchStatement + ") ";
        }

        /// <summary>
        /// Each % is prefixed with ^, the character the LIKE statement declares with ESCAPE '^', so
        /// a user's % matches itself rather than any text.
        /// </summary>
        private static string TransformSearchTextForLike(string searchText)
        {
            return searchText.Replace("%", "^%");
        }
    }
}
