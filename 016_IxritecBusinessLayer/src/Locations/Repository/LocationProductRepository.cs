/*
 * Looks up the product id stored on one location answer row, which is found only when its answer
 * id, element id and location id all match. A missing row throws RecordNotFoundException rather
 * than returning a default.
 */
using System.Linq;

using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations.Repository
{

   internal class LocationProductRepository
   {

      /// <summary>
      /// All three ids must match, so the same answer id under a different element or location
      /// finds no row.
      /// </summary>
      private const string LocationProductStatement = @"
         select LocationDataProductAnswer.PRD_ID as ProductId
         from LocationDataProductAnswer
         where     LocationDataProductAnswer.LDPA_ID = @locationProductId
               AND LocationDataProductAnswer.LDE_ID = @locationElementId
               AND LocationDataProductAnswer.LD_ID = @locationId";

      #region Location Product

      internal int GetProductInternalId(int locationProductInternalId, int locationElementid, int locationId)
      {
         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(LocationProductStatement,
            cacheCommand: true,
            parameters:
            new DbParameter[]
         {
                  new DbIntParameter("locationProductId", locationProductInternalId),
                  new DbIntParameter("locationElementId", locationElementid),
                  new DbIntParameter("locationId", locationId),
         }))
         {
            if (row == null)
            {
               throw new RecordNotFoundException();
            }

            // A row whose ProductId is null returns 0, not an exception, because GetValueOrDefault
            // falls back to the int default.
            return row.GetIntValue("ProductId").GetValueOrDefault();
         }
      }

      #endregion
   }
}
