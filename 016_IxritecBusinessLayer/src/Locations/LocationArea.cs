/*
 * Loads one location area by key from the Codelist table, limited to the location-area codelist,
 * and exposes its key and name.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations
{
   public class LocationArea
   {
      #region Constants

      /// <summary>
      /// Text, integer and decimal reserved values are selected, but only the key and name are
      /// read.
      /// </summary>
      private const string LocationAreaStatement = @"
         select Codelist.CL_KEY as CodelistItemInternalId,
                Codelist.CL_TParam as Name,
                Codelist.CL_TReserved as TextValue,
                Codelist.CL_LReserved as IntegerValue,
                Codelist.CL_NReserved as DecimalValue
         from Codelist
         where Codelist.CL_ID = @clId
           and Codelist.CL_KEY = @clKey";

      #endregion

      #region Constructors

      /// <summary>
      /// The query runs at once in the constructor, so each new LocationArea costs one database
      /// round trip.
      /// </summary>
      internal LocationArea(int locationAreaInternalId)
      {
         using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(LocationAreaStatement, true,
            new DbIntParameter("@clId", (int)CodelistItemId.LocationArea),
            new DbIntParameter("@clKey", locationAreaInternalId)))
         {
            // A key with no row in the location-area codelist throws RecordNotFoundException.
            if (dataReaderRow == null)
            {
               throw new RecordNotFoundException();
            }

            FillFieldsFromDataReader(dataReaderRow);
         }
      }

      #endregion

      #region Properties

      public int LocationAreaInternalId { get; internal set; }

      public string Name { get; internal set; }

      #endregion


      #region Methods

      private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
      {
         // A null key column yields 0.
         LocationAreaInternalId = readerRow.GetIntValue("CodelistItemInternalId").GetValueOrDefault();
         Name = readerRow.GetStringValue("Name", true);
      }

      #endregion
   }
}
