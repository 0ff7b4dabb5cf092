/*
 * Base for custom KPI exception data: it adds a label and its actions, and each subclass sets them
 * in its constructor.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.StoreRatings.Exceptions;

namespace Ixritec.BusinessLayer.StoreRatings
{
    public abstract class CustomKpiException : KpiExceptionData
    {
        public string Label { get; protected set; }

        public IEnumerable<CustomKpiExceptionAction> KpiExceptionActions { get; protected set; }
    }
}
