/*
 * Holds custom KPI exception data whose items are general-information definitions. Label and
 * actions are copied from the parsed parameters, and the data type is tagged for callers.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;
using Ixritec.BusinessLayer.StoreRatings.Exceptions;

namespace Ixritec.BusinessLayer.StoreRatings
{
    public class CustomKpiGenInfoException : CustomKpiException
    {
        private readonly IEnumerable<GenInfoDefinition> _genInfos;

        internal CustomKpiGenInfoException(IEnumerable<GenInfoDefinition> genInfos, XmlCustomizationExceptionParameters parameters)
        {
            Label = parameters.Label;
            KpiExceptionActions = parameters.Actions;

            _genInfos = genInfos;
            // Count is taken once here by enumerating genInfos, so it keeps that value even if the
            // sequence later yields other items.
            Count = _genInfos.Count();
            ExceptionDataType = KpiExceptionDataType.CustomGenInfoExceptionData;
        }

        public IEnumerable<GenInfoDefinition> GenInfos
        {
            get { return _genInfos; }
        }
    }
}
