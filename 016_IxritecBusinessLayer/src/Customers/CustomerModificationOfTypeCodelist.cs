/*
 * Holds a change to one of the customer's codelist fields, with the old and new values as
 * CodelistItem objects. OldDbValue and NewDbValue reduce each item to its internal id as
 * invariant-culture text. InitValues reverses this by parsing the id and looking the item up
 * again. The list searched is chosen from ModifiedField by GetCodelistItemId, so ModifiedField
 * must already hold the field when InitValues runs. A null or non-integer string becomes a null
 * item.
 */
using System;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.Customers
{
  public class CustomerModificationOfTypeCodelist : CustomerModification
  {
    /// <summary>
    /// Both constructors only forward their arguments to CustomerModification; OldValue and
    /// NewValue stay null until they are set directly or filled by InitValues.
    /// </summary>
    internal CustomerModificationOfTypeCodelist(int customerModificationRequestInternalId, int customerModificationInternalId) : base(customerModificationRequestInternalId, customerModificationInternalId)
    { }

    internal CustomerModificationOfTypeCodelist(CustomerField customerField, bool requiresApproval) : base(customerField, requiresApproval)
    { }

    /// <summary>
    /// Null means there is no item on that side of the change, and the matching DbValue property
    /// then returns null as well.
    /// </summary>
    public CodelistItem OldValue { get; internal set; }
    public CodelistItem NewValue { get; internal set; }

    public override CustomerFieldType Type { get { return CustomerFieldType.Codelist; } }

    internal override string OldDbValue
    {
      get
      {
        if (OldValue == null)
        {
          return null;
        }

        // Only the internal id is kept, formatted with the invariant culture, so an item with id
        // 42 becomes "42" whatever the current culture is.
        return OldValue.CodelistItemInternalId.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }
    }

    internal override string NewDbValue
    {
      get
      {
        if (NewValue == null)
        {
          return null;
        }

        return NewValue.CodelistItemInternalId.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }
    }

    internal override void InitValues(string oldValue, string newValue)
    {
      int id;
      // Both lines share the out variable id, and each TryParse overwrites it before its lookup.
      // "42" gives id 42, fetched from the list GetCodelistItemId picks; "abc" or a number beyond
      // Int32 range gives null without any lookup.
      OldValue = (oldValue != null && Int32.TryParse(oldValue, out id)) ? CodelistItemCollection.GetCodelistItem(GetCodelistItemId(), id) : null;
      NewValue = (newValue != null && Int32.TryParse(newValue, out id)) ? CodelistItemCollection.GetCodelistItem(GetCodelistItemId(), id) : null;
    }

    /// <summary>
    /// Maps ModifiedField to its list: Codelist1 to Codelist12 map to CustomerCodelist1 to
    /// CustomerCodelist12, and STCodelist1 to STCodelist12 map to CustomerSTCodelist1 to
    /// CustomerSTCodelist12.
    /// </summary>
    private CodelistItemId GetCodelistItemId()
    {
      // A field outside the 24 cases leaves this default value, which is returned and then used
      // for the lookup as it is.
      CodelistItemId codelistItemId = default(CodelistItemId);
      switch (ModifiedField)
      {
        case CustomerField.Codelist1:
          codelistItemId = CodelistItemId.CustomerCodelist1;
          break;
        case CustomerField.Codelist2:
          codelistItemId = CodelistItemId.CustomerCodelist2;
          break;
        case CustomerField.Codelist3:
          codelistItemId = CodelistItemId.CustomerCodelist3;
          break;
        case CustomerField.Codelist4:
          codelistItemId = CodelistItemId.CustomerCodelist4;
          break;
        case CustomerField.Codelist5:
          codelistItemId = CodelistItemId.CustomerCodelist5;
          break;
        case CustomerField.Codelist6:
          codelistItemId = CodelistItemId.CustomerCodelist6;
          break;
        case CustomerField.Codelist7:
          codelistItemId = CodelistItemId.CustomerCodelist7;
          break;
        case CustomerField.Codelist8:
          codelistItemId = CodelistItemId.CustomerCodelist8;
          break;
        case CustomerField.Codelist9:
          codelistItemId = CodelistItemId.CustomerCodelist9;
          break;
        case CustomerField.Codelist10:
          codelistItemId = CodelistItemId.CustomerCodelist10;
          break;
        case CustomerField.Codelist11:
          codelistItemId = CodelistItemId.CustomerCodelist11;
          break;
        case CustomerField.Codelist12:
          codelistItemId = CodelistItemId.CustomerCodelist12;
          break;
        case CustomerField.STCodelist1:
          codelistItemId = CodelistItemId.CustomerSTCodelist1;
          break;
        case CustomerField.STCodelist2:
          codelistItemId = CodelistItemId.CustomerSTCodelist2;
          break;
        case CustomerField.STCodelist3:
          codelistItemId = CodelistItemId.CustomerSTCodelist3;
          break;
        case CustomerField.STCodelist4:
          codelistItemId = CodelistItemId.CustomerSTCodelist4;
          break;
        case CustomerField.STCodelist5:
          codelistItemId = CodelistItemId.CustomerSTCodelist5;
          break;
        case CustomerField.STCodelist6:
          codelistItemId = CodelistItemId.CustomerSTCodelist6;
          break;
        case CustomerField.STCodelist7:
          codelistItemId = CodelistItemId.CustomerSTCodelist7;
          break;
        case CustomerField.STCodelist8:
          codelistItemId = CodelistItemId.CustomerSTCodelist8;
          break;
        case CustomerField.STCodelist9:
          codelistItemId = CodelistItemId.CustomerSTCodelist9;
          break;
        case CustomerField.STCodelist10:
          codelistItemId = CodelistItemId.CustomerSTCodelist10;
          break;
        case CustomerField.STCodelist11:
          codelistItemId = CodelistItemId.CustomerSTCodelist11;
          break;
        case CustomerField.STCodelist12:
          codelistItemId = CodelistItemId.CustomerSTCodelist12;
          break;
      }

      return codelistItemId;
    }
  }
}
