/*
 * A user-owned distribution list that can be renamed, given members, validated, saved and deleted.
 * The id constructor wraps a stored list, while the parameterless one makes a new list with no id,
 * whose member collection starts without a parent id until the first save assigns one. Save,
 * Validate and Delete each hand this object to a repository, and Save stores Owner, which the
 * owning collection sets.
 */
using System;
using Ixritec.BusinessLayer.DistributionLists.Repository;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.DistributionLists
{
    public class PersonalDistributionList : DistributionList
    {
        private readonly PersonalDistributionListRepository _distributionListRepository;
        private readonly Lazy<PersonalDistributionListMembersCollection> _members;
        private readonly ValidationRepository _validationRepository;

        internal PersonalDistributionList(int distributionListInternalId)
            : base(distributionListInternalId)
        {
            this._members = new Lazy<PersonalDistributionListMembersCollection>(
                () => new PersonalDistributionListMembersCollection(distributionListInternalId));
            this._distributionListRepository = new PersonalDistributionListRepository();
            this._validationRepository = new ValidationRepository();
        }

        internal PersonalDistributionList()
        {
            this._members = new Lazy<PersonalDistributionListMembersCollection>(
                () => new PersonalDistributionListMembersCollection());
            this._distributionListRepository = new PersonalDistributionListRepository();
            this._validationRepository = new ValidationRepository();
        }

        /// <summary>
        /// Validate reports an empty or whitespace-only name as MandatoryFieldHasNoValue.
        /// </summary>
        [MandatoryField]
        public string Name
        {
            get { return this.NameInternal; }
            set { this.NameInternal = value; }
        }

        public PersonalDistributionListMembersCollection Members
        {
            get { return this._members.Value; }
        }

        public override DistributionListType Type
        {
            get { return DistributionListType.Personal; }
        }

        /// <summary>
        /// Save passes this on, and the repository reads its id and Device, so it must be set
        /// before Save is called.
        /// </summary>
        internal User Owner { get; set; }

        public void Save()
        {
            this._distributionListRepository.Save(this, this.Owner);
        }

        public DistributionListValidation Validate()
        {
            return this._validationRepository.GetDistributionListValidation(this);
        }

        /// <summary>
        /// Called by DistributionListCollection.RemoveDistributionList, which then drops the item
        /// from the collection.
        /// </summary>
        internal void Delete()
        {
            this._distributionListRepository.Delete(this);
        }
    }
}
