/*
 * Manual discount capture off or on; SmartManualDiscountOnly is just another name for value 1.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum QuickOrderEntryManualDiscountCaptureOption
    {
        NoDiscountCapture = 0,
        DiscountCapture = 1,
        SmartManualDiscountOnly = DiscountCapture,
    }
}
