/*
 * Records the time at which a user first opened a sales folder document, once per user and
 * document. MarkSalesFolderDocumentAsOpened first runs an existence query on
 * SalesFolderDocumentStatusByUser and inserts a row only when none is found, so opening the same
 * document again keeps the first timestamp.
 */
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.SalesFolder.Repository
{
    internal class SalesFolderDocumentRepository
    {
        #region Statements

        /// <summary>
        /// The open time comes from CurrentDateTime.Instance, not from the database clock.
        /// </summary>
        private const string MarkAsOpenedByUserStatement =
         @"
         INSERT INTO SalesFolderDocumentStatusByUser (
            SFD_ID,
            USR_ID,
            SFDSU_OpenedAt)
         VALUES (
            @sfdId,
            @userId,
            @currentDateTime)";

        /// <summary>
        /// Selects a constant because only whether any row comes back matters.
        /// </summary>
        private const string CheckIfSalesFolderDocumentWasAlreadyOpenedStatement =
         @"
         select 1
           from SalesFolderDocumentStatusByUser
          where SFD_ID = @sfdId
            and USR_ID = @userId";

        #endregion

        #region Publicmethods

        internal void MarkSalesFolderDocumentAsOpened(SalesFolderDocument salesFolderDocument, User user)
        {
            // Checking first keeps this method from adding a second status row for the same
            // document and user pair.
            if (CheckIfSalesFolderDocumentWasAlreadyOpened(salesFolderDocument, user) == false)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(
                    MarkAsOpenedByUserStatement,
                    false,
                    new DbIntParameter("@sfdId", salesFolderDocument.SalesFolderDocumentInternalId),
                    new DbIntParameter("@userId", user.UserInternalId),
                    new DbDateTimeParameter("@currentDateTime", CurrentDateTime.Instance.Get()));
            }
        }

        #endregion

        #region Privatemethods

        private bool CheckIfSalesFolderDocumentWasAlreadyOpened(SalesFolderDocument salesFolderDocument, User user)
        {
            // ExecuteQueryTopOne yields null when nothing matches; a using statement on a null
            // value is allowed and simply disposes nothing.
            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                        CheckIfSalesFolderDocumentWasAlreadyOpenedStatement, true,
                        new DbIntParameter("sfdId", salesFolderDocument.SalesFolderDocumentInternalId),
                        new DbIntParameter("userId", user.UserInternalId)))
            {
                return row != null;
            }
        }

        #endregion
    }
}
