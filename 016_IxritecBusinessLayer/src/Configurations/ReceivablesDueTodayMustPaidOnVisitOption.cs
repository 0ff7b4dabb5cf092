/*
 * Internal reaction to receivables due today on a visit: Error, Warning or Disabled.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    enum ReceivablesDueTodayMustPaidOnVisitOption
    {
        Error = 0,
        Warning = 1,
        Disabled = 2,
    }
}
