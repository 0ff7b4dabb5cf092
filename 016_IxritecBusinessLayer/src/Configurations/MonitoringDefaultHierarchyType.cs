/*
 * Default hierarchy for monitoring: Category, Brand or a codelist, where each CodelistN has the
 * value N+1, for example Codelist5 = 6.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum MonitoringDefaultHierarchyType
    {
        Category = 0,
        Brand = 1,
        Codelist1 = 2,
        Codelist2 = 3,
        Codelist3 = 4,
        Codelist4 = 5,
        Codelist5 = 6,
        Codelist6 = 7,
        Codelist7 = 8,
        Codelist8 = 9,
        Codelist9 = 10,
        Codelist10 = 11,
        Codelist11 = 12,
        Codelist12 = 13,
    }
}
