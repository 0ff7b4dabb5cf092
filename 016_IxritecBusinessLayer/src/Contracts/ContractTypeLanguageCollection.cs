using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Contracts
{
  /// <summary>
  /// Kolekce jazykovych mutaci smlouvy.
  /// </summary>
  public class ContractTypeLanguageCollection : BusinessObjectCollection<int, ContractTypeLanguage>
  {
    /// <summary>
    /// This is appended to the base collection query as an extra condition, which is why it starts
    /// with "and".
    /// </summary>
    private const string ContractTypeStatement = @"
         and ContractTypeLocalization.CT_ID = @contractTypeInternalId";

    private readonly ContractType _contractType;
    private readonly Customer _customer;
    private readonly User _user;

    /// <summary>
    /// Lists only the language rows of the given contract type; the key column is CTL_ID and the
    /// items are sorted by language name, ascending.
    /// </summary>
    internal ContractTypeLanguageCollection(ContractType contractType, Customer customer, User user)
      : base("CTL_ID", "ContractTypeLocalization", ContractTypeStatement, new DbIntParameter("contractTypeInternalId", contractType.ContractTypeInternalId))
    {
      _contractType = contractType;
      _customer = customer;
      _user = user;
      SetItemsOrder(new SortingDescription("CTL_Language", SortingDirection.Ascending));
    }

    /// <summary>
    /// Provede nacteni jazykove mutace smlouvy ze zadaneho indexu kolekce.
    /// </summary>
    /// <param name="contractTypeLanguageInternalId">Interni identifikator jazykove mutace smlouvy.</param>
    /// <returns>Jazyková mutace smlouvy pro uvedeny index.</returns>
    public ContractTypeLanguage GetContractTypeLanguage(int contractTypeLanguageInternalId)
    {
      return GetObjectByInternalId(contractTypeLanguageInternalId);
    }

    /// <summary>
    /// Provede nacteni jazykove mutace smlouvy ze zadaneho indexu kolekce.
    /// </summary>
    /// <param name="index">Index jazykove mutace smlouvy v kolekci.</param>
    /// <returns>Business objekt jazykove mutace smlouvy pro uvedeny index.</returns>
    public ContractTypeLanguage GetContractTypeLanguageAtIndex(int index)
    {
      return GetObjectAtIndex(index);
    }

    /// <summary>
    /// Nacteni jazykove mutace smlouvy.
    /// </summary>
    /// <param name="primaryKey">Primarni klic zaznamu, tj. ContractTypeLanguageInternalId</param>
    /// <returns>Nactena jazykova mutace smlouvy pro konkretni primarni klic.</returns>
    protected override ContractTypeLanguage Load(int primaryKey)
    {
      // Each item is loaded through the ContractTypeLanguage constructor with the owning type id,
      // so an id that belongs to another type throws RecordNotFoundException.
      return new ContractTypeLanguage(_contractType.ContractTypeInternalId, primaryKey, _customer, _user);
    }
  }
}
