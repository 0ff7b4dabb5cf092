/*
 * A material at a customer that is tracked by serial number. It looks up the latest photo of that
 * exact piece across both material movements and audits.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.PosMaterials
{
      public class PosMaterialWithSerialNumber : PosMaterial
      {
            /// <summary>
            /// Unions the non-null photo names from movement rows and audit rows that share this
            /// product, serial number and customer. Each photo is dated by its movement or audit,
            /// and the newest comes first. UNION also drops duplicate name-and-date pairs.
            /// </summary>
            private const string ImageStatement = @"
         select ImageName, Date 
         from  (select ProdMoveRow.PMR_Photo_StorageFileName as ImageName,  
                       ProdMove.PM_Date as Date
                from ProdMove
                  join ProdMoveRow 
                     on ProdMove.PM_TID = ProdMoveRow.PM_TID
                        and ProdMoveRow.Prd_id = @prd_id  
                        and ProdMoveRow.PMR_SerialNumber = @serialNumber
                        and ProdMoveRow.PMR_Photo_StorageFileName is not null
                where ProdMove.Cus_id = @cus_id
               union
                select POSAuditRow.PAR_Photo_StorageFileName as ImageName, 
                       POSAudit.PA_Placed as Date
                from POSAudit
                  join POSAuditRow 
                     on POSAudit.PA_ID = POSAuditRow.PA_ID
                        and POSAuditRow.Prd_id = @prd_id  
                        and POSAuditRow.PAR_SerialNumber = @serialNumber
                        and POSAuditRow.PAR_Photo_StorageFileName is not null
                where POSAudit.Cus_id = @cus_id)
           order by Date Desc";

            internal PosMaterialWithSerialNumber(Customer customer, int posMaterialInternalId, int productId)
                  : base(customer, posMaterialInternalId, productId)
            {
            }

            public string SerialNumber
            {
                  get { return PosMaterialSerialNumber; }
            }

            public string TagNumber
            {
                  get { return PosMaterialTagNumber; }
            }

            /// <summary>
            /// Runs the query on each call, with no caching. ExecuteQueryTopOne takes the first
            /// row, which is the most recent photo. The method returns null when neither source has
            /// one.
            /// </summary>
            public string GetPosMaterialImageName()
            {
                  string imageName = null;

                  using (var imageDataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                        ImageStatement,
                        false,
                        new DbIntParameter("prd_id", ProductInternalId),
                        new DbIntParameter("cus_id", Customer.CustomerInternalId),
                        new DbStringParameter("serialNumber", SerialNumber, true)))
                  {
                        if (imageDataReaderRow != null)
                        {
                              imageName = imageDataReaderRow.GetStringValue("ImageName", true);
                        }
                  }
                  return imageName;

            }

            public override PosMaterialSerialNumberType PosMaterialSerialNumberType
            {
                  get { return PosMaterialSerialNumberType.WithSerialNumber; }
            }
      }
}
