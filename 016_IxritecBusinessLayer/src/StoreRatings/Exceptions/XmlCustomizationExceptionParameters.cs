/*
 * Internal struct holding the SQL statement, field names, type, label, value message and actions
 * for a custom Kpi exception; assignment copies the fields, but the Actions sequence is shared by
 * reference.
 */
using System;
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.StoreRatings.Exceptions
{
    internal struct XmlCustomizationExceptionParameters
    {
        internal string SqlStatement;
        internal string SqlField;
        internal string SqlValueField;
        internal string SqlTargetField;
        internal string Type;
        internal string Label;
        internal string ValueFieldMessage;
        internal IEnumerable<CustomKpiExceptionAction> Actions;
    }
}
