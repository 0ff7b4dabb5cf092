/*
 * Empty MandatoryField subtype placed on drivers log properties such as MileageAtEnd.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Cars
{
   internal class MandatoryFieldForFinal : MandatoryField
    {
    }
}
