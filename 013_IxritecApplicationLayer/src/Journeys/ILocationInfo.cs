/*
 * A journey location that exposes its LocationInfoType.
 */
using System;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Journeys
{
    public interface ILocationInfo
    {
        LocationInfoType Type { get; }
    }
}
