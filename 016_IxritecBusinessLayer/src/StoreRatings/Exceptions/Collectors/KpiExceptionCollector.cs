/*
 * Abstract root of the KPI exception collectors. Each subclass implements CollectKpiException for
 * an optional product category and returns the data, or null, and Database exposes the current
 * context's database.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    public abstract class KpiExceptionCollector
    {
        private XmlConfigurationRepository _xmlConfigurationRepository;
        
        internal abstract KpiExceptionData CollectKpiException(int? productCategoryId);

        /// <summary>
        /// Read from DatabaseContext.Current on each access, so it follows whichever context is
        /// current at call time.
        /// </summary>
        internal Database Database
        {
            get { return DatabaseContext.Current.Database; }
        }
    }
}
