using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Absences.Repository;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Absences
{
    /// <summary>
    /// The absences of one user, keyed by ABS_ID and filtered by USR_ID through the default
    /// condition.
    /// </summary>
    public class AbsenceCollection : BusinessObjectCollection<int, Absence>
    {
        #region Statements

        private const string DataSourceStatement = @"
                Absence";

        private const string DefaultConditionStatement = @"
                and Absence.USR_ID = @userId";

        #endregion
        private readonly User _user;

        public AbsenceCollection(User user)
            : base(
                "Absence.ABS_ID",
                DataSourceStatement,
                DefaultConditionStatement,
                new DbIntParameter("userId", user.UserInternalId))
        {
            _user = user;

            // Sorted by start ascending by default. Ties on the same start put the higher id
            // first.
            SetItemsOrder(
                new SortingDescription("Absence.ABS_Start", SortingDirection.Ascending),
                new SortingDescription("Absence.ABS_ID", SortingDirection.Descending));
        }

        /// <summary>
        /// Getting a <see cref="Absence"/> detail by its internalId
        /// </summary>
        /// <param name="absenceInternalId">Absence internalId</param>
        /// <returns></returns>
        public Absence GetAbsence(int absenceInternalId)
        {
            return GetObjectByInternalId(absenceInternalId);
        }

        /// <summary>
        /// Getting a <see cref="Absence"/> detail by index in collection
        /// </summary>
        /// <param name="index">Absence index</param>
        /// <returns></returns>
        public Absence GetAbsenceAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Creates <see cref="AbsenceRequest"/> instance for creating a new <see cref="Absence"/>.
        /// </summary>
        /// <returns></returns>
        public AbsenceRequest GetNewRequest()
        {
            return new AbsenceRequest(_user);
        }

        /// <summary>
        /// Saves a new <see cref="Absence"/> request using <see cref="AbsenceRequest"/> instance and returns saved <see cref="Absence"/>.
        /// </summary>
        /// <returns></returns>
        public Absence SaveNewRequest(AbsenceRequest absenceRequest)
        {
            // CanBeSaved throws on invalid input rather than returning false, so this guard only
            // triggers if it ever returns false.
            if (!absenceRequest.CanBeSaved())
                throw new InvalidOperationException();
            AbsenceRepository absenceRepository = new AbsenceRepository();

            var newAbsence = absenceRepository.SaveNewRequest(absenceRequest);
            // The saved absence goes in at index 0 whatever the sort order, so it shows first
            // until the items are loaded again.
            this.InsertItem(newAbsence, 0);
            return newAbsence;
        }

        /// <summary>
        /// Loads data related to this instance of <see cref="BusinessObjectCollection"/>.
        /// </summary>
        /// <param name="filterBuilder"><see cref="AbsenceCollectionFilterBuilder"/></param>
        /// <returns></returns>
        public IEnumerable<int> LoadItems(AbsenceCollectionFilterBuilder filterBuilder)
        {
            // The date direction comes from the filter builder. The id stays descending as the tie
            // breaker.
            SetItemsOrder(new SortingDescription("Absence.ABS_Start", filterBuilder.DateSorting),
                new SortingDescription("Absence.ABS_ID", SortingDirection.Descending));

            return base.LoadItems(filterBuilder);
        }

        protected override Absence Load(int i)
        {
            return new Absence(_user, i);
        }
    }
}
