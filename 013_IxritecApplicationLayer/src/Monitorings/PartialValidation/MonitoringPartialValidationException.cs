/*
 * Exception subclass that carries only a message, which it hands unchanged to the base Exception.
 */
using System;

namespace Ixritec.ApplicationLayer.Monitorings.PartialValidation
{
    public class MonitoringPartialValidationException : Exception
    {
        public MonitoringPartialValidationException(string message) : base(message)
        {

        }

    }
}
