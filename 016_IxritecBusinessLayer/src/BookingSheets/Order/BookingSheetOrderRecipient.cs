using System;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   /// <summary>
   /// Represents the class for BookingSheetOrder recipient
   /// </summary>
   public class BookingSheetOrderRecipient
   {
      /// <summary>
      /// Gets the email
      /// </summary>
      public string Email { get; private set; } 
      /// <summary>
      /// Gets the name
      /// </summary>
      public string Name { get; private set; }
      /// <summary>
      /// Gets the sent date
      /// </summary>
      public DateTime? SentDate { get; private set; } 
      /// <summary>
      /// Gets if recipient is read-only
      /// </summary>
      public bool IsReadOnly { get; private set; }


      /// <summary>
      /// Creates instance of BookingSheetOrderRecipient
      /// </summary>
      /// <param name="readerRow">Database row</param>
      internal BookingSheetOrderRecipient(DbDataReaderData readerRow)
      {
         // Name and Email are read as nullable, so a stored recipient may have either missing.
         Name = readerRow.GetStringValue("Name", true);
         Email = readerRow.GetStringValue("Email", true);
         SentDate = readerRow.GetDateTimeValue("SentDate");
         // A recipient is editable only when a matching EditableBookingSheetOrderRecipients row
         // was joined; without one JoinedMail is null and the recipient is read-only.
         IsReadOnly = readerRow.GetStringValue("JoinedMail", true) == null;
      }
      /// <summary>
      /// Creates instance of BookingSheetOrderRecipient
      /// </summary>
      /// <param name="email">Email</param>
      internal BookingSheetOrderRecipient(string email)
      {
         // Recipients added by hand have no name and no sent date until stored.
         Email = email;
         IsReadOnly = false;
      }
      /// <summary>
      /// Creates instance of BookingSheetOrderRecipient
      /// </summary>
      /// <param name="contact">Contact</param>
      internal BookingSheetOrderRecipient(Contact contact)
      {
         Email = contact.Email;
         // Only the non-empty name parts are kept, so "A", null, "", "B" gives "A, B"; if every
         // part is empty the name is an empty string.
         Name = String.Join(", ", new[] { contact.Name, contact.Name2, contact.Name3, contact.Name4 }.Where(x => !String.IsNullOrEmpty(x)));
         IsReadOnly = false;
      }
      
   }
}
