/*
 * Edits and lists the members of one personal distribution list and reports each add or remove
 * through events. The members collection comes from a delegate supplied at construction; it is
 * fetched on first use and kept for the presenter's lifetime. Every business call runs on
 * CustomTaskScheduler, and the results are wrapped as application-layer User objects in a
 * CollectionPresenter. PersonalDistributionList subscribes to MemberAdded and MemberRemoved and
 * passes them on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.DistributionLists;

namespace Ixritec.ApplicationLayer.Messages
{
    public class PersonalDistributionListMemberPresenter
    {
        private PersonalDistributionListMembersCollection _listMembersCollection;
        private readonly Func<PersonalDistributionListMembersCollection> _getMembersCollectionFunc;

        internal PersonalDistributionListMemberPresenter(Func<PersonalDistributionListMembersCollection> getMembersCollectionFunc)
        {
            _getMembersCollectionFunc = getMembersCollectionFunc;
        }

        public event EventHandler<User> MemberAdded;
        public event EventHandler<User> MemberRemoved;
        
        /// <summary>
        /// Lazily fetches the collection on first access and caches it, so all member operations
        /// work on the same instance.
        /// </summary>
        private PersonalDistributionListMembersCollection ListMembersCollection
        {
            get
            {
                if (_listMembersCollection == null)
                {
                    this._listMembersCollection = this._getMembersCollectionFunc();
                }

                return _listMembersCollection;
            }
        }

        /// <summary>
        /// Loads a new UserCollection on every call, so the users offered come from the whole user
        /// store and not from this list.
        /// </summary>
        public async Task<CollectionPresenter<User>> GetAvaliableMembersAsync()
        {
            var users = new List<User>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var userCollection = new BusinessLayer.Users.UserCollection();
                userCollection.LoadItems();
                users.AddRange(userCollection.Select(user => new User(user)));
            });

            return new CollectionPresenter<User>(users);
        }

        public async Task<CollectionPresenter<User>> GetMembersAsync()
        {
            var users = new List<User>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // The cached collection is loaded only once. Later calls list the in-memory items,
                // including members added or removed since the load.
                if (!ListMembersCollection.IsLoaded)
                {
                    ListMembersCollection.LoadItems();
                }

                users.AddRange(ListMembersCollection.Select(user => new User(user)));
            });

            return new CollectionPresenter<User>(users);
        }

        public async Task AddMemberAsync(User member)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // Passes the wrapped business user to the collection. Member must not be null,
                // because its BlUser is read.
                this.ListMembersCollection.AddMember(member.BlUser);
            });

            // Raised only after the scheduled change finishes. If the change throws, the await
            // passes the exception on and no event is raised.
            this.RaiseMemberAddedEvent(member);
        }

        public async Task RemoveMemberAsync(User member)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                this.ListMembersCollection.RemoveMember(member.BlUser);
            });

            this.RaiseMemberRemovedEvent(member);
        }

        private void RaiseMemberRemovedEvent(User member)
        {
            if (this.MemberRemoved != null)
            {
                this.MemberRemoved(this, member);
            }
        }

        private void RaiseMemberAddedEvent(User member)
        {
            if (this.MemberAdded != null)
            {
                this.MemberAdded(this, member);
            }
        }
    }
}
