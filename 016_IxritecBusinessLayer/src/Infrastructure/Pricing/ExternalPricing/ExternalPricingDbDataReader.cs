/*
 * Presents a database reader as a lazy sequence of row wrappers. Each row is wrapped in
 * ExternalPricingDbDataReaderData only when it is enumerated, and Dispose releases the underlying
 * reader.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.ExternalPricing
{
    using System.Collections.Generic;

    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

    internal class ExternalPricingDbDataReader : IExternalPricingDbDataReader
    {
        private readonly DbDataReader _dbDataReader;

        internal ExternalPricingDbDataReader(DbDataReader dbDataReader)
        {            
            this._dbDataReader = dbDataReader;
        }

        public IEnumerator<IExternalPricingDbDataReaderData> GetEnumerator()
        {
            // Each element the reader yields is cast to DbDataReaderData; an element of any other
            // type would throw during enumeration.
            foreach (DbDataReaderData ele in this._dbDataReader)
            {
                yield return new ExternalPricingDbDataReaderData(ele);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Dispose()
        {
            this._dbDataReader.Dispose();
        }
    }
}
