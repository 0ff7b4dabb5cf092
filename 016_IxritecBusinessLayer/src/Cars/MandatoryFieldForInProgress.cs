/*
 * Empty MandatoryField subtype placed on NewDriversLog properties such as Car and Date.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Cars
{
   internal class MandatoryFieldForInProgress : MandatoryField
    {
    }
}
