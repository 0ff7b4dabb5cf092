/*
 * Attribute with no members and an internal type, so it can be applied only within this assembly.
 */
using System;

namespace Ixritec.BusinessLayer.Infrastructure
{
    internal class MandatoryField : Attribute
    {
    }
}
