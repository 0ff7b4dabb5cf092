/*
 * Exception with no message or extra data that only this assembly can construct.
 */
using System;

namespace Ixritec.BusinessLayer.Infrastructure
{
    public class RecordNotFoundException : Exception
    {
        internal RecordNotFoundException()
        {
        }
    }
}
