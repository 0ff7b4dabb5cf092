/*
 * Holds custom KPI exception data listing general-information definitions, each paired with its
 * formatted value. Label and actions are copied from the parsed parameters.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;
using Ixritec.BusinessLayer.StoreRatings.Exceptions;

namespace Ixritec.BusinessLayer.StoreRatings
{
    public class CustomKpiGenInfoWithValueException : CustomKpiException
    {
        private readonly IEnumerable<System.Tuple<GenInfoDefinition, FormattedValue>> _genInfos;

        internal CustomKpiGenInfoWithValueException(
            IEnumerable<System.Tuple<GenInfoDefinition, FormattedValue>> genInfos, XmlCustomizationExceptionParameters parameters)
        {
            Label = parameters.Label;
            KpiExceptionActions = parameters.Actions;

            _genInfos = genInfos;
            // Enumerates the pairs once to fix Count. GenInfos returns the same sequence, which
            // callers enumerate again.
            Count = _genInfos.Count();
            ExceptionDataType = KpiExceptionDataType.CustomGenInfoWithValueExceptionData;
        }

        public IEnumerable<System.Tuple<GenInfoDefinition, FormattedValue>> GenInfos
        {
            get { return _genInfos; }
        }
    }
}
