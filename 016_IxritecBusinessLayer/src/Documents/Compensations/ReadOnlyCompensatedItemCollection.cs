/*
 * Lists the compensated rows of one final compensation and builds each one as a
 * ReadOnlyCompensatedItem through Load. The base collection is given the OrderRow table, its
 * ORDR_ID key, and filter fragments that limit the rows to this compensation and to the
 * compensated row type. Items are ordered by ORDR_SeqNo ascending.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
  public class ReadOnlyCompensatedItemCollection : BusinessObjectCollection<int, ReadOnlyCompensatedItem>
  {
    #region Constants

    /// <summary>
    /// Both fragments start with "and", so they are concatenated and used as extra conditions added
    /// to the base collection's query.
    /// </summary>
    private const string OnlyCompensatedRowStatement = @"
         and OrderRow.ORD_TID = @ordTid";

    private const string OnlyCompensatedRowTypeStatement = @"
         and OrderRow.ORDR_IntType = @compensated";
    #endregion

    #region Constructor

    internal ReadOnlyCompensatedItemCollection(FinalCompensation finalCompensation)
      : base("ORDR_ID", "OrderRow", OnlyCompensatedRowStatement + OnlyCompensatedRowTypeStatement, new DbIntParameter("ordTid", finalCompensation.CompensationInternalId), new DbIntParameter("compensated", (int)CompensationItemType.Compensated))
    {
      SetItemsOrder(new SortingDescription("ORDR_SeqNo", SortingDirection.Ascending));
      _finalCompensation = finalCompensation;
    }
    #endregion

    #region Public methods

    public ReadOnlyCompensatedItem GetCompensatedItem(int compensatedItemInternalId)
    {
      return GetObjectByInternalId(compensatedItemInternalId);
    }

    public ReadOnlyCompensatedItem GetCompensatedItemAtIndex(int index)
    {
      return GetObjectAtIndex(index);
    }

    /// <summary>
    /// Fills the filter with the compensation's customer and sales team before the base class
    /// loads. It returns the loaded row ids.
    /// </summary>
    public IEnumerable<int> LoadItems(ReadOnlyCompensatedItemCollectionFilterBuilder filterBuilder)
    {
      filterBuilder.SetFilterParameters(_finalCompensation.Customer, _finalCompensation.SalesTeam);
      return base.LoadItems(filterBuilder);
    }
    #endregion

    #region ObjectCollectionBase abstract methods implementation

    /// <summary>
    /// Each call builds a new item, which runs its own database query for that row.
    /// </summary>
    protected override ReadOnlyCompensatedItem Load(int primaryKey)
    {
      return new ReadOnlyCompensatedItem(_finalCompensation, primaryKey);
    }
    #endregion

    #region Private fields

    private readonly FinalCompensation _finalCompensation;
    #endregion
  }
}
