/*
 * Answer kinds a form question can take, explicitly coded 0 to 12 from Numeric to Group.
 */
namespace Ixritec.BusinessLayer.Forms
{
    public enum FormQuestionType
    {
        Numeric = 0,
        Date = 1,
        OneFromMany = 2,
        Photo = 3,
        ManyFromMany = 4,
        Text = 5,
        Logical = 6,
        Wholesaler = 7,
        Customer = 8,
        Product = 9,
        Calculated = 10,
        CustomerContact = 11,
        Group = 12,
    }
}
