/*
 * Internal contract for an objective with a settable description and status.
 */
using System;

namespace Ixritec.BusinessLayer.Objectives
{
    internal interface IObjective
    {
        String Description { get; set; }
        ObjectiveStatus Status { get; set; }
    }
}
