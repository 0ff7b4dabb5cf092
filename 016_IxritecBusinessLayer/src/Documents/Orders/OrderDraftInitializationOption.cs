/*
 * Base for draft initialization options, recording only whether an option is built in.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Documents.Orders
{
  public abstract class OrderDraftInitializationOption
  {
    protected OrderDraftInitializationOption(bool isBuiltIn)
    {
      IsBuiltIn = isBuiltIn;
    }

    public bool IsBuiltIn { get; }
  }
}
