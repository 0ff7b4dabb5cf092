/*
 * Form answer states coded 1, 2 and 8; every other value names no member.
 */
namespace Ixritec.BusinessLayer.Forms
{
    internal enum FormAnswerStatus
    {
        Delayed = 1,
        Realized = 2,
        FinalizedEditable = 8,
    }
}
