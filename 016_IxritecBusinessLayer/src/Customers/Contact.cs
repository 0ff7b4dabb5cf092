/*
 * Loads one customer contact by its internal id in a single query. It exposes the phone, mobile,
 * fax and email, plus up to four name lines from the joined customer row. The constructor runs the
 * query, rejects a missing row and copies each aliased column into its property, so the properties
 * are all set once the object exists.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Customers
{
    public class Contact
    {
        /// <summary>
        /// The left outer join keeps a contact whose CUS_ID has no matching customer; the row still
        /// comes back, and the four name columns read as null.
        /// </summary>
        const string SelectStatement = @"
         SELECT CUSC_Phone as Phone,
                CUSC_Mobile as Mobile,
                CUSC_Fax as Fax,
                CUSC_Email as Email,
                CUS_Name as Name,
                CUS_Name2 as Name2,
                CUS_Name3 as Name3,
                CUS_Name4 as Name4
         FROM CusContact
         LEFT OUTER JOIN Customer
              ON Customer.CUS_ID = CusContact.CUS_ID
         WHERE CUSC_ID = @contactInternalId";
       
        internal Contact(int contactInternalId)
        {
            using (DbDataReaderRow readerRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectStatement, true,
                                                          new DbIntParameter("contactInternalId", contactInternalId)))
            {
                // A null row means no contact matched the id, so construction fails with
                // RecordNotFoundException instead of returning an object with empty properties.
                if (readerRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(readerRow);
            }            
        }

        public string Phone { get; internal set; }

        public string Mobile { get; internal set; }

        public string Fax { get; internal set; }

        public string Email { get; internal set; }

        internal string Name { get; set; }

        internal string Name2 { get; set; }

        internal string Name3 { get; set; }

        internal string Name4 { get; set; }

        /// <summary>
        /// Reads columns by the aliases given in SelectStatement, so renaming an alias there needs
        /// the same change here.
        /// </summary>
        void FillFieldsFromDataReader(DbDataReaderRow newReaderRow)
        {
            this.Phone = newReaderRow.GetStringValue("Phone", true);
            this.Mobile = newReaderRow.GetStringValue("Mobile", true);
            this.Fax = newReaderRow.GetStringValue("Fax", true);
            this.Email = newReaderRow.GetStringValue("Email", true);

            this.Name = newReaderRow.GetStringValue("Name", true);
            this.Name2 = newReaderRow.GetStringValue("Name2", true);
            this.Name3 = newReaderRow.GetStringValue("Name3", true);
            this.Name4 = newReaderRow.GetStringValue("Name4", true);
        }
    }
}
