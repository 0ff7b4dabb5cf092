/*
 * Read-only view of a customer record: its CustomerInfoType, four name lines and postal address
 * fields. Nothing here is settable; implementers supply every value.
 */
namespace Ixritec.BusinessLayer.Customers
{
    public interface ICustomerInfo
    {
        CustomerInfoType Type { get; }

        string Name { get; }

        string Name2 { get; }

        string Name3 { get; }

        string Name4 { get; }

        string Address1 { get; }

        string Address2 { get; }

        string City { get; }

        string Zip { get; }

        string District { get; }

        string Country { get; }

        string State { get; }
    }
}
