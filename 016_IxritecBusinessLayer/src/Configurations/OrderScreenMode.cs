/*
 * Order screen variants, where Normal, QuickOrder and Windows alias values 0 to 2, and values 3 to
 * 6 are further distinct modes.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum OrderScreenMode
    {
        Classic = 0,
        QuickEntry = 1,
        OneCodeBase = 2,
        Normal = Classic,
        QuickOrder = QuickEntry,
        Windows = OneCodeBase,
        Quicksales = 3,
        QuicksalesFromOverview = 4,
        OrderSuggestion = 5,
        MerchandisingPlacement = 6,
    }
}
