/*
 * Turns a decimal price into display text through GetValueForPrice.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public interface IBasePriceFormater
    {
        string GetValueForPrice(decimal value);
    }
}
