/*
 * Application-layer wrapper around a business-layer personal distribution list: it exposes the
 * list's name, member editing, validation, saving and removal. Member changes go through a
 * PersonalDistributionListMemberPresenter created in the constructor, whose MemberAdded and
 * MemberRemoved events are passed on as this object's public events. Saving and removal do their
 * business work on CustomTaskScheduler and then raise internal events that
 * PersonalDistributionListPresenter subscribes to. Removal is delegated to RemoveAction, which
 * must be set before RemoveAsync is called. DisposeAction is optional and lets the creator detach
 * its handlers when the object is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.DistributionLists;
using Ixritec.BusinessLayer.Infrastructure;
using ValidationResultType = Ixritec.ApplicationLayer.Infrastructure.ValidationResultType;

namespace Ixritec.ApplicationLayer.Messages
{
    public class PersonalDistributionList : DistributionList, IDisposable
    {   
        private readonly BusinessLayer.DistributionLists.PersonalDistributionList personalDistributionList;
        private readonly PersonalDistributionListMemberPresenter listMemberPresenter;
        
        internal PersonalDistributionList(BusinessLayer.DistributionLists.PersonalDistributionList distributionList)
            : base(distributionList)
        {
            personalDistributionList = distributionList;
            // The members collection is passed as a delegate, so it is read from the business list
            // only when the member presenter first needs it.
            listMemberPresenter = new PersonalDistributionListMemberPresenter(() => distributionList.Members);
            // These subscriptions last until UnhookEvents or Dispose detaches them.
            listMemberPresenter.MemberAdded += HandleOnMemberAdded;
            listMemberPresenter.MemberRemoved += HandleOnMemberRemoved;
        }

        public event EventHandler<User> PersonalDistributionListMemberAdded;
        public event EventHandler<User> PersonalDistributionListMemberRemoved;
        internal event EventHandler PersonalDistributionListSaved;
        internal event EventHandler PersonalDistributionListRemoved;

        public override DistributionListType Type
        {
            get { return DistributionListType.Personal; }
        }

        public PersonalDistributionListMemberPresenter MemberPresenter
        {
            get { return this.listMemberPresenter; }
        }

        /// <summary>
        /// Caps the name at 128 characters for data-annotation validation. Business validation in
        /// ValidateAsync is separate from this check.
        /// </summary>
        [StringLengthAttribute(128)]
        public string Name
        {
            get { return this.personalDistributionList.Name; }
            set { this.personalDistributionList.Name = value; }
        }

        /// <summary>
        /// Set by PersonalDistributionListPresenter to remove the underlying business list. Dispose
        /// clears it.
        /// </summary>
        internal Action RemoveAction { get; set; }

        /// <summary>
        /// Invoked once by Dispose and then cleared, so a second Dispose call does nothing further
        /// through it.
        /// </summary>
        internal Action DisposeAction { get; set; }
        
        public async Task SaveAsync()
        {
            // Saving is refused with InvalidOperationException when validation returns any Error
            // result. Callers can run ValidateAsync first to see which failures caused this.
            var validation = await ValidateAsync();
            if (!validation.Result)
            {
                throw new InvalidOperationException();
            }

            await CustomTaskScheduler.Schedule(() =>
            {   
                this.personalDistributionList.Save();
            });

            // Raised only after the save work has finished. If the save throws, the await passes
            // the exception on and the event is not raised.
            this.RaisePersonalDistributionListSavedEvent();
        }

        public async Task RemoveAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // Runs the presenter-supplied removal on the scheduler thread; the Removed event
                // follows only after it completes.
                this.RemoveAction();
            });

            this.RaisePersonalDistributionListRemovedEvent();
        }

        public async Task<PersonalDistributionListValidation> ValidateAsync()
        {
            var failedValidations = new List<PersonalDistributionListValidationResult>();

            BusinessLayer.DistributionLists.DistributionListValidation validation = null;
            // The validation variable is assigned inside the scheduled work, and it is read only
            // after the await.
            await CustomTaskScheduler.Schedule(() =>
            {
                validation = this.personalDistributionList.Validate();
            });
            

            // Only the MandatoryFieldHasNoValue and NameIsAlreadyUsed failures are carried over,
            // both as errors. Any other business failure is dropped and so does not affect Result.
            foreach (DistributionListValidationResult validationResult in validation.FailedValidations)
            {
                if (validationResult.Identification == DistributionListValidationFailure.MandatoryFieldHasNoValue)
                {
                    failedValidations.Add(new PersonalDistributionListValidationResult(
                        ValidationResultType.Error, 
                        PersonalDistributionListValidationFailure.MandatoryFieldHasNoValue));
                }
                else if (validationResult.Identification == DistributionListValidationFailure.NameIsAlreadyUsed)
                {
                    failedValidations.Add(new PersonalDistributionListValidationResult(
                        ValidationResultType.Error,
                        PersonalDistributionListValidationFailure.NameIsAlreadyUsed));
                }
            }

            return new PersonalDistributionListValidation(failedValidations);
        }

        /// <summary>
        /// Stops relaying member events. The presenter calls this when it drops or removes the
        /// list.
        /// </summary>
        internal void UnhookEvents()
        {
            listMemberPresenter.MemberAdded -= HandleOnMemberAdded;
            listMemberPresenter.MemberRemoved -= HandleOnMemberRemoved;
        }

        protected override string GetRegexExpression()
        {
            // The list's Name is the text this item offers for regular-expression filtering.
            return this.Name;
        }

        private void HandleOnMemberRemoved(object sender, User e)
        {
            RaisePersonalDistributionListMemberRemovedEvent(e);
        }

        private void RaisePersonalDistributionListMemberRemovedEvent(User user)
        {
            // Each Raise method checks for subscribers first, because invoking an event with no
            // handlers would throw NullReferenceException.
            if (this.PersonalDistributionListMemberRemoved != null)
            {
                this.PersonalDistributionListMemberRemoved(this, user);
            }
        }

        private void HandleOnMemberAdded(object sender, User e)
        {
            RaisePersonalDistributionListMemberAddedEvent(e);
        }

        private void RaisePersonalDistributionListMemberAddedEvent(User user)
        {
            if (this.PersonalDistributionListMemberAdded != null)
            {
                this.PersonalDistributionListMemberAdded(this, user);
            }
        }

        private void RaisePersonalDistributionListRemovedEvent()
        {
            if (this.PersonalDistributionListRemoved != null)
            {
                this.PersonalDistributionListRemoved(this, EventArgs.Empty);
            }
        }

        private void RaisePersonalDistributionListSavedEvent()
        {
            if (this.PersonalDistributionListSaved != null)
            {
                this.PersonalDistributionListSaved(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Detaches from the member presenter, clears RemoveAction, and then runs and clears
        /// DisposeAction.
        /// </summary>
        public void Dispose()
        {
            this.listMemberPresenter.MemberAdded -= HandleOnMemberAdded;
            this.listMemberPresenter.MemberRemoved -= HandleOnMemberRemoved;
            RemoveAction = null;
            if (this.DisposeAction != null)
            {
                this.DisposeAction.Invoke();
            }

            DisposeAction = null;
        }
    }
}
