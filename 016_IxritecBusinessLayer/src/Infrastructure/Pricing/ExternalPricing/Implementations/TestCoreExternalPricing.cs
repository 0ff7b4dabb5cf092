/*
 * Test calculator: it sets ReservedText to a fixed marker on the matching TemporaryOrder row,
 * waits three seconds and reports success. The configuration and logger passed to the constructor
 * are not kept, and cancellation does nothing.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.ExternalPricing.Implementations
{
    using System.Threading.Tasks;

    public class TestCoreExternalPricing : IExternalPricingCalculator
    {
        private readonly IExternalPricingDatabase _database;
        /// <summary>
        /// The order id is bound as a parameter rather than placed in the text.
        /// </summary>
        private const string UpdateStatement = @"
         UPDATE TemporaryOrder
            SET ReservedText = 'Recalculated'
         WHERE OrderInternalId = @orderInternalId";

        public TestCoreExternalPricing(string configuration, IExternalPricingLogger logger, IExternalPricingDatabase database)
        {
            this._database = database;
        }

        public bool RecalculateDocument(string orderInternalId, out string errorMessage)
        {
            this._database.ExecuteNonQuery(TestCoreExternalPricing.UpdateStatement, this._database.CreateDbStringParameter("orderInternalId", orderInternalId));
            // Blocks the calling thread for 3000 ms after the update.
            Task.Delay(3000).Wait();
            errorMessage = null;
            return true;
        }

        public void CancelRecalculation()
        {
        }
    }
}
