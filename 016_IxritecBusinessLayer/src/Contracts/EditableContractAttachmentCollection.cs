using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Contracts
{
  /// <summary>
  /// Kolekce priloh smlouvy, ktere lze editovat.
  /// </summary>
  public class EditableContractAttachmentCollection : BusinessObjectCollection<int, ContractAttachment>
  {
    /// <summary>
    /// This is appended to the base collection query as an extra condition, which is why it starts
    /// with "and".
    /// </summary>
    private const string OnlyContractStatement = @"
         and ContractAttachment.CNT_ID = @contractId";

    private readonly ContractDraft _contractDraft;

    internal EditableContractAttachmentCollection(ContractDraft contractDraft)
      : base("CA_ID", "ContractAttachment", OnlyContractStatement, new DbIntParameter("contractId", contractDraft.ContractDraftInternalId))
    {
      _contractDraft = contractDraft;

      // These lists record changes since the last ClearChanges, kept separate from the item list
      // itself.
      RemovedAttachments = new List<ContractAttachment>();
      AddedAttachments = new List<ContractAttachment>();
    }

    internal List<ContractAttachment> RemovedAttachments { get; }

    internal List<ContractAttachment> AddedAttachments { get; }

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
    /// Odstrani prilohu ze smlouvy.
    /// </summary>
    /// <param name="attachment">Priloha smlouvy.</param>
    public void RemoveContractAttachment(ContractAttachment attachment)
    {
      // Removing is refused when the contract type does not allow uploading attachments, just like
      // adding.
      if (!_contractDraft.Type.AllowUploadAttachment)
      {
        throw new InvalidOperationException();
      }

      // pokud jde o existujici zaznam, tak je treba pridat do seznamu pro smazani
      if (attachment.ContractAttachmentInternalId.HasValue && !RemovedAttachments.Contains(attachment))
      {
        RemovedAttachments.Add(attachment);

        // pokud jde o pridanou prilohu, tak jde zase odebrat ze seznamu pridanych priloh
      }
      else if (!attachment.ContractAttachmentInternalId.HasValue && AddedAttachments.Contains(attachment))
      {
        AddedAttachments.Remove(attachment);
      }

      DeleteItem(attachment);
    }

    /// <summary>
    /// Prida pilohu do smlouvy.
    /// </summary>
    /// <param name="name">Nazev prilohy.</param>
    /// <param name="blobFileName">Nazev souboru prilohy.</param>
    /// <returns>Vlozena priloha.</returns>
    public ContractAttachment AddContractAttachment(string name, string blobFileName)
    {
      // Adding is allowed only when the draft's contract type permits uploading attachments.
      if (!_contractDraft.Type.AllowUploadAttachment)
      {
        throw new InvalidOperationException();
      }

      ContractAttachment contractAttachment = new ContractAttachment(name, blobFileName);
      // A new attachment has no id yet; it stays in this list until the changes are cleared.
      AddedAttachments.Add(contractAttachment);

      InsertItem(contractAttachment);
      return contractAttachment;
    }

    /// <summary>
    /// Resets the pending lists without touching the loaded items.
    /// </summary>
    internal void ClearChanges()
    {
      RemovedAttachments.Clear();
      AddedAttachments.Clear();
    }

    /// <summary>
    /// Nacteni prilohy smlouvy.
    /// </summary>
    /// <param name="primaryKey">Primarni klic zaznamu, tj. ContractAttachment.ContractAttachmentInternalId</param>
    /// <returns>Nactena priloha smlouvy pro konkretni primarni klic.</returns>
    protected override ContractAttachment Load(int primaryKey)
    {
      // A draft without an id passes 0 as the contract id here.
      return new ContractAttachment(_contractDraft.ContractDraftInternalId.GetValueOrDefault(), primaryKey);
    }
  }
}
