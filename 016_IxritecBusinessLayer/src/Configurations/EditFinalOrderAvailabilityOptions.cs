/*
 * Internal enum choosing who may edit final orders and until when.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    enum EditFinalOrderAvailabilityOptions
    {
        AllUntilCutoff = 0,
        MyOnlyUntilCutoff = 1,
        MyOnlyUntilSynchronization = 2,
        Disabled = 3,
        Anytime = 4,
    }
}
