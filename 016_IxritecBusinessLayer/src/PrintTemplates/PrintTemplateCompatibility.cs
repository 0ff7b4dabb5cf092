/*
 * Two compatibility values, Upl as 0 and Ham as 1.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
    public enum PrintTemplateCompatibility
    {
        Upl,
        Ham
    }
}
