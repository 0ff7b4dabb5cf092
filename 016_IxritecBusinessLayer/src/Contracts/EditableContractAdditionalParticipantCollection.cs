using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.Contracts
{
  /// <summary>
  /// Kolekce spoluucastniku smlouvy, kteri lze editovat.
  /// </summary>
  public class EditableContractAdditionalParticipantCollection : BusinessObjectCollection<int, Customer>
  {
    /// <summary>
    /// This is appended to the base collection query as an extra condition, which is why it starts
    /// with "and".
    /// </summary>
    private const string OnlyContractStatement = @"
         and ContractCustomer.CNT_ID = @contractId";

    /// <summary>
    /// The filter uses the draft id as it is when the collection is created.
    /// </summary>
    internal EditableContractAdditionalParticipantCollection(ContractDraft contractDraft)
      : base("CUS_ID", "ContractCustomer", OnlyContractStatement, new DbIntParameter("contractId", contractDraft.ContractDraftInternalId))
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
    /// Prida spoluucastnika smlouvy.
    /// </summary>
    public void AddContractAdditionalParticipant(Customer customer)
    {
      // The items have to be loaded before a change, otherwise the insert would act on a
      // collection that has not been read.
      if (!IsLoadedItems())
      {
        throw new System.InvalidOperationException();
      }

      InsertItem(customer);
    }

    /// <summary>
    /// Odebere spoluucastnika smlouvy.
    /// </summary>
    public void RemoveContractAdditionalParticipant(Customer customer)
    {
      // Same rule as for adding: the items must be loaded before removing one.
      if (!IsLoadedItems())
      {
        throw new System.InvalidOperationException();
      }

      DeleteItem(customer);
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
