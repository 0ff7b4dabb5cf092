/*
 * Sales folder categories a filter can select: all files, download state, recency, favorites, and
 * document kind.
 */
namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    public enum SalesFolderCategoryType
    {
        AllFiles,
        AvailableForDownload,
        Downloaded,
        New,
        Recent,
        Favorites,
        SalesDocuments,
        TrainingMaterials
    }
}
