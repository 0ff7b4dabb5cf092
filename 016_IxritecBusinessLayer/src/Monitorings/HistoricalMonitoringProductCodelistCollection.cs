/*
 * Builds a read-only, lazily loaded list of the keys of one codelist, limited to keys that appear
 * in the temporary classification rows for the answer's GUID or that match a classification column
 * of an available product. The constructor hands the base collection its selected column, its FROM
 * clause, an extra WHERE filter and two parameters, then sets the row order. Each LoadItems call
 * first fetches a read-only storage proxy from the answer, and Load passes that proxy into every
 * item it builds, so items built before any LoadItems call get a null proxy. Load returns null for
 * every key when no codelist id was given.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
  /// <summary>
  /// Product codelist collection readonly 
  /// </summary>
  public class HistoricalMonitoringProductCodelistCollection : BusinessObjectCollection<int, HistoricalMonitoringProductCodelist>
  {
    #region Fields

    /// <summary>
    /// The GUID test sits in the ON clause, not in WHERE, so the left outer join keeps every
    /// Codelist row and only limits which temporary rows join to it.
    /// </summary>
    internal const string DataSourceStatement = @"
          Codelist
            left outer join TemporaryMonitoringAnswerProductClassificationRows
              on Codelist.CL_ID = TemporaryMonitoringAnswerProductClassificationRows.CodelistID
              and Codelist.CL_Key = TemporaryMonitoringAnswerProductClassificationRows.CodelistKey
             and TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId";

    /// <summary>
    /// Appended to the WHERE clause, which is why it starts with "and". A key qualifies if a
    /// temporary classification row for this GUID points to it, or if an available product's
    /// column, picked by the case on the codelist id, equals it. For a codelist id not listed in
    /// the case, the case yields null, so only the first branch can admit keys. The final condition
    /// keeps only rows of the requested codelist, and a null id matches no row under standard SQL
    /// null comparison.
    /// </summary>
    private static readonly string AllProductCategory = @"
         and (   exists (select 1
                           from TemporaryMonitoringAnswerProductClassificationRows
                              join Codelist as MonitoringCodelist
                                 on MonitoringCodelist.CL_ID = TemporaryMonitoringAnswerProductClassificationRows.CodelistID
                                 and MonitoringCodelist.CL_Key = TemporaryMonitoringAnswerProductClassificationRows.CodelistKey
                          where TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId
                            and MonitoringCodelist.CL_ID = Codelist.CL_ID
                            and MonitoringCodelist.CL_Key = Codelist.CL_Key)
              or exists (select 1
                           from TemporaryMonitoringAvailableProducts
                             left outer join Product
                               on Product.PRD_ID = TemporaryMonitoringAvailableProducts.ProductID
                          where TemporaryMonitoringAvailableProducts.GuID = @guId
                            and  (case @codelistInternalId 
                                    when 240 then Product.PRD_CL1 
                                    when 241 then Product.PRD_CL2
                                    when 242 then Product.PRD_CL3
                                    when 243 then Product.PRD_CL4
                                    when 244 then Product.PRD_CL5
                                    when 245 then Product.PRD_CL6
                                    when 253 then Product.PRD_CL7
                                    when 254 then Product.PRD_CL8
                                    when 255 then Product.PRD_CL9
                                    when 256 then Product.PRD_CL10
                                    when 257 then Product.PRD_CL11
                                    when 258 then Product.PRD_CL12
                                  end) = Codelist.CL_Key)
             )
             and Codelist.CL_ID = @codelistInternalId";

    private readonly HistoricalMonitoringAnswer _monitoringAnswer;

    /// <summary>
    /// Replaced on every LoadItems call and stays null until the first one.
    /// </summary>
    private HistoricalMonitoringAnswerStorageProxy _monitoringAnswerStorageProxy;

    /// <summary>
    /// When null, the query matches no rows and Load returns null.
    /// </summary>
    private int? _codelistInternalId;
    #endregion

    #region Constructors
    /// <summary>
    /// The constructor reads monitoringAnswer.TemporaryAnswerInternalId, so monitoringAnswer must
    /// not be null. "distinct" returns each key once even when the left join pairs it with several
    /// temporary rows.
    /// </summary>
    internal HistoricalMonitoringProductCodelistCollection(
      HistoricalMonitoringAnswer monitoringAnswer,
      int? codelistInternalId)
      : base("distinct Codelist.CL_Key", DataSourceStatement, AllProductCategory,
          new DbGuidParameter("guId", monitoringAnswer.TemporaryAnswerInternalId),
          new DbIntParameter("codelistInternalId", codelistInternalId))
    {
      _monitoringAnswer = monitoringAnswer;
      _codelistInternalId = codelistInternalId;
      // A null CL_SeqNo sorts as 32768, after any smaller sequence number, and CL_TParam breaks
      // ties. Example: sequence numbers 5, null and 2 come out as 2, 5, null.
      SetItemsOrder(new SortingDescription("coalesce(Codelist.CL_SeqNo,32768)", SortingDirection.Ascending),
                    new SortingDescription("Codelist.CL_TParam", SortingDirection.Ascending));
    }
    #endregion

    #region Methods

    /// <summary>
    /// Gets the product codelist at the specified 0-based index.
    /// </summary>
    /// <param name="index">The 0-based index of the product codelist item to retrieve.</param>
    /// <returns>HistoricalMonitoringProductCodelist</returns>
    public HistoricalMonitoringProductCodelist GetMonitoringProductCodelistAtIndex(int index)
    {
      return GetObjectAtIndex(index);
    }

    /// <summary>
    /// Returns the product codelist item corresponding to a specified internal identifier.
    /// </summary>
    /// <param name="codelistItemInternalId">The internal identifier of the product codelist item to retrieve.</param>
    public HistoricalMonitoringProductCodelist GetMonitoringProductCodelist(int codelistItemInternalId)
    {
      return GetObjectByInternalId(codelistItemInternalId);
    }

    /// <summary>
    /// Retrieve codelist items that are in the collection.
    /// </summary>
    /// <param name="filterBuilder">If not null search filter will be used to retrieve items</param>
    /// <returns>IEnumerable of internal identifiers</returns>
    public IEnumerable<int> LoadItems(MonitoringProductCodelistCollectionFilterBuilder filterBuilder)
    {
      // Each call fetches the proxy again, so items created after this load use the proxy current
      // at load time.
      _monitoringAnswerStorageProxy = _monitoringAnswer.GetMonitoringReadOnlyAnswerStorageProxy();
      return base.LoadItems(filterBuilder);
    }

    /// <summary>
    /// Retrieve all codelist items that are in the collection.
    /// </summary>
    /// <returns>IEnumerable of internal identifiers</returns>
    public override IEnumerable<int> LoadItems()
    {
      _monitoringAnswerStorageProxy = _monitoringAnswer.GetMonitoringReadOnlyAnswerStorageProxy();
      return base.LoadItems();
    }
    #endregion

    #region Protected Methods
    protected override HistoricalMonitoringProductCodelist Load(int codelistItemInternalId)
    {
      if (!_codelistInternalId.HasValue)
        return null;
      // Each item gets the collection's codelist id, its own key and the proxy from the last
      // LoadItems call.
      return new HistoricalMonitoringProductCodelist(_codelistInternalId.Value, codelistItemInternalId, _monitoringAnswerStorageProxy);
    }
    #endregion
  }
}
