using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Contracts
{
  /// <summary>
  /// Kolekce priloh smlouvy, ktere nelze editovat.
  /// </summary>
  public class ReadOnlyContractAttachmentCollection : BusinessObjectCollection<int, ContractAttachment>
  {
    /// <summary>
    /// The only contract statement.
    /// </summary>
    private const string OnlyContractStatement = @"
         and ContractAttachment.CNT_ID = @contractId";

    private readonly FinalContract _finalContract;

    /// <summary>
    /// Lists the attachments of the final contract, filtered by its id at the moment the collection
    /// is built.
    /// </summary>
    internal ReadOnlyContractAttachmentCollection(FinalContract finalContract)
      : base("CA_ID", "ContractAttachment", OnlyContractStatement, new DbIntParameter("contractId", finalContract.FinalContractInternalId))
    {
      _finalContract = finalContract;
    }

    /// <summary>
    /// Provede nacteni prilohy smlouvy ze zadaneho indexu kolekce.
    /// </summary>
    /// <param name="contractAttachmentInternalId">Interni identifikator prilohy smlouvy.</param>
    /// <returns>PRiloha smlouvy pro uvedeny index.</returns>
    public ContractAttachment GetContractAttachment(int contractAttachmentInternalId)
    {
      return GetObjectByInternalId(contractAttachmentInternalId);
    }

    /// <summary>
    /// Provede nacteni prilohy smlouvy ze zadaneho indexu kolekce.
    /// </summary>
    /// <param name="index">Index prilohy smlouvy v kolekci.</param>
    /// <returns>Business objek prilohy smlouvy pro uvedeny index.</returns>
    public ContractAttachment GetContractAttachmentAtIndex(int index)
    {
      return GetObjectAtIndex(index);
    }


    /// <summary>
    /// Nacteni prilohy smlouvy.
    /// </summary>
    /// <param name="primaryKey">Primarni klic zaznamu, tj. ContractAttachment.ContractAttachmentInternalId</param>
    /// <returns>Nactena priloha smlouvy pro konkretni primarni klic.</returns>
    protected override ContractAttachment Load(int primaryKey)
    {
      // Uses the final contract's id, which is never null, unlike a draft's.
      return new ContractAttachment(_finalContract.FinalContractInternalId, primaryKey);
    }
  }
}
