/*
 * Screens that show the sales folder; SalesFolder is the only member, with value zero.
 */
namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    public enum SalesFolderScreenUsage
    {
        SalesFolder
    }
}
