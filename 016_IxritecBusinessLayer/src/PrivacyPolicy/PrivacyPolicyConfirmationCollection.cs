/*
 * Collection of privacy policy confirmations keyed by PPC_ID and limited to one user or one
 * customer contact. Each constructor gives the BusinessObjectCollection base the key column, the
 * table, an extra where fragment and its parameter, then sorts newest first. The base obtains each
 * item through Load, which uses the loading constructor of PrivacyPolicyConfirmation. LoadItems
 * accepts a PrivacyPolicyConfirmationFilterBuilder to narrow the result.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.PrivacyPolicy
{
    public class PrivacyPolicyConfirmationCollection : BusinessObjectCollection<int, PrivacyPolicyConfirmation>
    {
        #region Statements

        /// <summary>
        /// Customer scope, which requires USR_ID to be null. The user scope below requires CUS_ID
        /// to be null, so a row that has both ids matches neither scope.
        /// </summary>
        private const string OnlyCustomerStatement =
            @"
             and PrivacyPolicyConfirmation.CUS_ID = @cusId
             and PrivacyPolicyConfirmation.USR_ID is NULL";

        private const string OnlyUserStatement =
            @"
             and PrivacyPolicyConfirmation.CUS_ID is NULL
             and PrivacyPolicyConfirmation.USR_ID = @usrId";

        #endregion

        #region Infrastructure

        /// <summary>
        /// User scope. user is dereferenced before the base constructor runs, so it must not be
        /// null.
        /// </summary>
        internal PrivacyPolicyConfirmationCollection(User user)
            : base(
                "PPC_ID",
                "PrivacyPolicyConfirmation",
                OnlyUserStatement,
                new DbIntParameter("usrId", user.UserInternalId))
        {
            // Sorts by PPC_Confirmed after datetime(...,'localtime') conversion, latest
            // confirmation first.
            SetItemsOrder(new SortingDescription("datetime(PrivacyPolicyConfirmation.PPC_Confirmed,'localtime')", SortingDirection.Descending));
        }

        /// <summary>
        /// Customer scope: the contact's ContactInternalId is matched against CUS_ID.
        /// </summary>
        internal PrivacyPolicyConfirmationCollection(CustomerContact customerContact)
            : base(
                "PPC_ID",
                "PrivacyPolicyConfirmation",
                OnlyCustomerStatement,
                new DbIntParameter("cusId", customerContact.ContactInternalId))
        {
            SetItemsOrder(new SortingDescription("datetime(PrivacyPolicyConfirmation.PPC_Confirmed,'localtime')", SortingDirection.Descending));
        }

        /// <summary>
        /// Looks up the item by its PPC_ID through GetObjectByInternalId in the base class.
        /// </summary>
        public PrivacyPolicyConfirmation GetPrivacyPolicyConfirmation(int privacyPolicyConfirmationInternalId)
        {
            return GetObjectByInternalId(privacyPolicyConfirmationInternalId);
        }

        public PrivacyPolicyConfirmation GetPrivacyPolicyConfirmationAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// The new keyword hides the base LoadItems, so callers here must pass this type's builder.
        /// The ints from the base call are passed through.
        /// </summary>
        public new IEnumerable<int> LoadItems(PrivacyPolicyConfirmationFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// The object has no id and a default date when it goes to InsertItem. Unlike
        /// PrivacyPolicyRepository.Insert, it takes a Customer rather than a CustomerContact.
        /// </summary>
        public PrivacyPolicyConfirmation CreateNewPrivacyPolicyConfirmation(User user, Customer customer)
        {
            var newPrivacyPolicyConfirmation = new PrivacyPolicyConfirmation(user, customer);
            InsertItem(newPrivacyPolicyConfirmation);

            return newPrivacyPolicyConfirmation;
        }

        #endregion

        #region Loading

        /// <summary>
        /// If the row is missing, the constructor throws RecordNotFoundException.
        /// </summary>
        protected override PrivacyPolicyConfirmation Load(int primaryKey)
        {
            return new PrivacyPolicyConfirmation(primaryKey);
        }

        #endregion
    }
}
