using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.Contracts
{
  /// <summary>
  /// Kolekce spoluucastniku smlouvy, ktere nelze editovat.
  /// </summary>
  public class ReadOnlyContractAdditionalParticipantCollection : BusinessObjectCollection<int, Customer>
  {
    /// <summary>
    /// This is appended to the base collection query as an extra condition, which is why it starts
    /// with "and".
    /// </summary>
    private const string OnlyContractStatement = @"
         and ContractCustomer.CNT_ID = @contractId";

    /// <summary>
    /// Same ContractCustomer source as the editable collection, but it is keyed by the final
    /// contract id and has no add or remove methods.
    /// </summary>
    internal ReadOnlyContractAdditionalParticipantCollection(FinalContract finalContract)
      : base("CUS_ID", "ContractCustomer", OnlyContractStatement, new DbIntParameter("contractId", finalContract.FinalContractInternalId))
    {
    }

    /// <summary>
    /// Provede nacteni spoluucastnika smlouvy ze zadaneho indexu kolekce.
    /// </summary>
    /// <param name="customerInternalId">Interni identifikator spoluucastnika smlouvy.</param>
    /// <returns>Spoluucastnik smlouvy pro uvedeny index.</returns>
    public Customer GetContractAdditionalParticipant(int customerInternalId)
    {
      return GetObjectByInternalId(customerInternalId);
    }

    /// <summary>
    /// Provede nacteni spoluucastnika smlouvy ze zadaneho indexu kolekce.
    /// </summary>
    /// <param name="index">Index spoluucastnika smlouvy v kolekci.</param>
    /// <returns>Business objekt spoluucastnika smlouvy pro uvedeny index.</returns>
    public Customer GetContractAdditionalParticipantAtIndex(int index)
    {
      return GetObjectAtIndex(index);
    }



    /// <summary>
    /// Nacteni spoluucastnika smlouvy.
    /// </summary>
    /// <param name="primaryKey">Primarni klic zaznamu, tj. Customer.InternalId</param>
    /// <returns>Nacteny business objekt spoluucastnika smlouvy pro konkretni primarni klic.</returns>
    protected override Customer Load(int primaryKey)
    {
      // The primary key is the customer id, so each participant is loaded as a plain Customer.
      return new Customer(primaryKey);
    }
  }
}
