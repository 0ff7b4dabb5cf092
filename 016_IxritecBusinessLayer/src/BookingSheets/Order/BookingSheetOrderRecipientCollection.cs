using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   /// <summary>
   /// Represents the class for managing of BookingSheetOrder recipients
   ///</summary>
   public class BookingSheetOrderRecipientCollection : IEnumerable<BookingSheetOrderRecipient>
   {
      /// <summary>
      /// Gets if collection has been loaded
      /// </summary>
      public bool IsLoaded { get; private set; }

      /// <summary>
      /// Returns BookingSheetOrderRecipient identified by eamil parameter
      /// </summary>
      /// <param name="email">Email</param>
      /// <returns>BookingSheetOrderRecipient if any item matching filter can be found within collection; otherwise, null</returns>
      public BookingSheetOrderRecipient GetBookingSheetOrderRecipient(string email)
      {
         // Every member except the enumerator needs LoadItems to have run first; GetEnumerator on
         // an unloaded collection yields nothing.
         if(!IsLoaded)
         {
            throw new InvalidOperationException();
         }
         // Matching is exact and case-sensitive, so addresses differing only in case are treated
         // as different recipients.
         return _recipients.FirstOrDefault(x => x.Email == email);
      }
      /// <summary>
      /// Returns BookingSheetOrderRecipient identified by index parameter
      /// </summary>
      /// <param name="index">Index</param>
      /// <returns>BookingSheetOrderRecipient if any item matching filter can be found within collection; otherwise, null</returns>
      public BookingSheetOrderRecipient GetBookingSheetOrderRecipientAtIndex(int index)
      {
         if(!IsLoaded)
         {
            throw new InvalidOperationException();
         }
         // No range check here; an out-of-range index throws from the list.
         return _recipients[index];
      }
      /// <summary>
      /// Removes BookingSheetOrderRecipient instance
      /// </summary>
      /// <param name="bookingSheetOrderRecipient">BookingSheetOrderRecipient instance to remove</param>
      public void RemoveItem(BookingSheetOrderRecipient bookingSheetOrderRecipient)
      {
         if(!IsLoaded)
         {
            throw new InvalidOperationException();
         }
         // Read-only recipients are the stored ones without an editable entry and cannot be
         // removed.
         if(bookingSheetOrderRecipient.IsReadOnly)
         {
            throw new InvalidOperationException();
         }
         // Removes the first entry with the same e-mail, not necessarily the instance passed in;
         // if none matches, Remove(null) changes nothing.
         _recipients.Remove(_recipients.FirstOrDefault(x => x.Email == bookingSheetOrderRecipient.Email));
      }
      /// <summary>
      /// Adds BookingSheetOrderRecipient
      /// </summary>
      /// <param name="email">Email</param>
      /// <returns>BookingSheetOrderRecipient recipient</returns>
      public BookingSheetOrderRecipient AddItem(string email)
      {
         if(!IsLoaded)
         {
            throw new InvalidOperationException();
         }
         // Duplicate addresses are rejected by exact string equality.
         if(_recipients.FirstOrDefault(x => x.Email == email) != null)
         {
            throw new InvalidOperationException();
         }
         var recipient = new BookingSheetOrderRecipient(email);
         _recipients.Add(recipient);
         return recipient;
      }
      /// <summary>
      /// Adds BookingSheetOrderRecipient
      /// </summary>
      /// <param name="contact">Contact</param>
      /// <returns>BookingSheetOrderRecipient recipient</returns>
      public BookingSheetOrderRecipient AddItem(Contact contact)
      {
         if(!IsLoaded)
         {
            throw new InvalidOperationException();
         }
         // Duplicate check uses the contact's e-mail, so two contacts sharing an address cannot
         // both be added.
         if(_recipients.FirstOrDefault(x => x.Email == contact.Email) != null)
         {
            throw new InvalidOperationException();
         }
         var recipient = new BookingSheetOrderRecipient(contact);
         _recipients.Add(recipient);
         return recipient;
      }
      /// <summary>
      /// Loads collection from database according to its filter and sorting
      /// </summary>
      public void LoadItems()
      {
         // Reloading replaces the list, dropping any recipients added or removed since the last
         // load.
         _recipients = new List<BookingSheetOrderRecipient>();
         // An order without an internal id has nothing stored, so it loads as an empty but loaded
         // collection.
         if(_bookingSheetOrder.BookingSheetOrderInternalId != null)
         {
            const string loadItemsStatement = @"
         select BookingSheetOrderRecipient.BSOR_Mail as Email,
                BookingSheetOrderRecipient.BSOR_RecipientName as Name,
                BookingSheetOrderRecipient.BSOR_Sent as SentDate,
                EditableBookingSheetOrderRecipients.EBSOR_Mail as JoinedMail
         from BookingSheetOrderRecipient
            left outer join EditableBookingSheetOrderRecipients
              on EditableBookingSheetOrderRecipients.EBSOR_Mail = BookingSheetOrderRecipient.BSOR_Mail
             and EditableBookingSheetOrderRecipients.BSOH_ID = BookingSheetOrderRecipient.BSOH_ID
         where BookingSheetOrderRecipient.BSOH_ID = @bookingSheetOrderHeader";

            using(var databaseReader = DatabaseContext.Current.Database.ExecuteQuery(loadItemsStatement, true, new DbIntParameter("bookingSheetOrderHeader", _bookingSheetOrder.BookingSheetOrderInternalId)))
            {
               foreach(DbDataReaderData readerRow in databaseReader)
               {
                  _recipients.Add(new BookingSheetOrderRecipient(readerRow));
               }
            }
         }
         // Set only after the read finishes, so a failing query leaves the collection unloaded.
         IsLoaded = true;
      }
      /// <summary>
      /// Returns total number of loaded records
      /// in collection (datacontext).
      /// </summary>
      /// <returns>Total number of loaded records.</returns>
      public int Count()
      {
         if(!IsLoaded)
         {
            throw new InvalidOperationException();
         }
         return _recipients.Count;
      }
      /// <summary>
      /// Returns an enumerator that iterates through a collection.
      /// </summary>
      /// <returns>
      /// An IEnumerator object that can be used to iterate through the collection.
      /// </returns>
      public IEnumerator<BookingSheetOrderRecipient> GetEnumerator()
      {
         return (_recipients ?? Enumerable.Empty<BookingSheetOrderRecipient>()).GetEnumerator();
      }
      /// <summary>
      /// Returns an enumerator that iterates through a collection.
      /// </summary>
      /// <returns>
      /// An IEnumerator object that can be used to iterate through the collection.
      /// </returns>
      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
      /// <summary>
      /// Create instance of BookingSheetOrderRecipientCollection
      /// </summary>
      /// <param name="bookingSheetOrder">Booking sheet order instance</param>
      internal BookingSheetOrderRecipientCollection(BookingSheetOrder bookingSheetOrder)
      {
         _bookingSheetOrder = bookingSheetOrder;
      }



      private readonly BookingSheetOrder _bookingSheetOrder;
      private List<BookingSheetOrderRecipient> _recipients;
   }
}
