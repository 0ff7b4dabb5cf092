/*
 * Warehouse product filter kinds: a category hierarchy, a POS-materials-only switch, and twelve
 * numbered codelists, with Codelist1 at value 2.
 */
namespace Ixritec.ApplicationLayer.Warehouses.Filters
{
    public enum WarehouseProductFilterType
    {
        CategoryHierarchy,
        POSMaterialsOnly,

        Codelist1,
        Codelist2,
        Codelist3,
        Codelist4,
        Codelist5,
        Codelist6,
        Codelist7,
        Codelist8,
        Codelist9,
        Codelist10,
        Codelist11,
        Codelist12
    }
}
