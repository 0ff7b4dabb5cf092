using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Campaigns
{

    /// <summary>
    /// One quantity scale of a campaign group. It is loaded from the database at construction, and
    /// both identifiers must match a single row.
    /// </summary>
    public class CampaignGroupScale
    {
        #region Private constants

        /// <summary>
        /// Lazy loading statement for <see cref="CampaignGroupScale"/>
        /// </summary>
        private const string CampaignGroupScaleStatement =
            @"
         select MarkActGroupScale.MAGS_ScaleQty as ScaleQty,
               MarkActGroupScale.MAGS_ScaleUnit as ScaleUnit
           from MarkActGroupScale
          where MarkActGroupScale.MAG_ID = @group_Id
            and MarkActGroupScale.MAGS_ID = @scale_Id";

        #endregion

        #region Public properties

        /// <summary>
        /// The scale quantity
        /// </summary>
        public int Quantity { get; private set; }

        /// <summary>
        /// The scale unit name.
        /// </summary>
        public string UnitName { get; private set; }

        /// <summary>
        /// Gives the campaign group internal identifier.
        /// </summary>
        public int CampaignGroupInternalId { get; }

        /// <summary>
        /// The internal identifier of the campaign scale.
        /// </summary>
        public int CampaignGroupScaleInternalId { get; }
        #endregion

        #region Constructors

        public CampaignGroupScale(int campaignGroupInternalId, int scaleId)
        {
            this.CampaignGroupInternalId = campaignGroupInternalId;
            this.CampaignGroupScaleInternalId = scaleId;
            // The data is loaded in the constructor, so every construction runs a database query.
            // A missing row throws rather than producing an empty scale.
            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(CampaignGroupScaleStatement, true,
                new DbIntParameter("group_Id", campaignGroupInternalId),
                new DbIntParameter("scale_Id", scaleId)))
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Fills the fields from <see cref="DbDataReaderRow"/> object.
        /// </summary>
        /// <param name="dataReaderRow">The <see cref="DbDataReaderRow"/> object</param>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null quantity in the database is read as 0. A scale without a quantity is
            // therefore indistinguishable from a scale of zero.
            this.Quantity = dataReaderRow.GetIntValue("ScaleQty").GetValueOrDefault();
            this.UnitName = dataReaderRow.GetStringValue("ScaleUnit");
        }

        #endregion
    }
}
