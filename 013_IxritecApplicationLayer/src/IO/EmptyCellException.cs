/*
 * Exception type that carries only a message and adds no data.
 */
using System;

namespace Ixritec.ApplicationLayer.IO
{
    public class EmptyCellException : Exception
    {
        public EmptyCellException(string message) : base(message)
        {

        }
    }
}
