/*
 * Sort orders for customer contacts; telephone has only an ascending member, unlike surname, name
 * and title.
 */
namespace Ixritec.BusinessLayer.Customers
{
    public enum CustomerContactSorting
    {
        SurnameAscending = 0,
        SurnameDescending = 1,
        NameAscending = 2,
        NameDescending = 3,
        TitleAscending = 4,
        TitleDescending = 5,
        TelephoneAscending = 6,
    }
}
