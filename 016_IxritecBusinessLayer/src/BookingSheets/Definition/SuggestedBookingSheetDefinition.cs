/*
 * Booking sheet definition from which a suggested order can be created for a customer and user.
 * Its product groups are built lazily from this definition on first access, and the deadline is
 * exposed read-only from the base. Create needs a user and throws without one.
 */
using System;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
   public class SuggestedBookingSheetDefinition : BookingSheetDefinition
   {
      private readonly Customer _customer;
      private readonly User _user;
      private readonly Lazy<SuggestedBookingSheetProductGroupCollection> _suggestedBookingSheetProductGroups;

      internal SuggestedBookingSheetDefinition(int primaryKey, Customer customer, User user)
         : base(primaryKey, customer, user)
      {
         _customer = customer;
         _user = user;

         // Lazy builds the collection once, on first access; in its default mode that single
         // creation is also thread-safe.
         _suggestedBookingSheetProductGroups = new Lazy<SuggestedBookingSheetProductGroupCollection>(() => new SuggestedBookingSheetProductGroupCollection(this));
      }

      public DateTime? Deadline
      {
         get
         {
            return this.DeadlineInternal;
         }
      }

      public SuggestedBookingSheetProductGroupCollection SuggestedBookingSheetProductGroups
      {
         get
         {
            return _suggestedBookingSheetProductGroups.Value;
         }
      }

      public SuggestedBookingSheetOrder Create()
      {
         if (_user == null)
         {
            throw new InvalidOperationException("Can not create booking sheet order in read only context!");
         }
         return new SuggestedBookingSheetOrder(this, _customer, _user);
      }
   }
}
