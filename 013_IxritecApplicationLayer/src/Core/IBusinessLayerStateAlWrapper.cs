using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.Infrastructure.Pricing;
using System;

namespace Ixritec.ApplicationLayer.Core
{
    /// <summary>
    /// Controls the lifetime of the business layer: Start must come before other calls and Stop
    /// ends it; IsStarted reports which state holds.
    /// </summary>
    internal interface IBusinessLayerStateAlWrapper
    {
        /// <summary>
        ///     True if BL has been started. False otherwise.
        /// </summary>
        bool IsStarted { get; }

        /// <summary>
        /// Connection string handed to printing.
        /// </summary>
        string PrintingConnectionString { get; }

        /// <summary>
        ///     Starts BL.
        /// </summary>
        void Start(
            string pathToDatabase,
            string key,
            IGeographicCoordinatesProvider geographicCoordinatesProvider,
            IDispatcher dispatcher,
            IPrintEngine printEngine,
            IExternalPricing externalPricing,
            Func<bool> checkSingleThreadAccesToDbFunc);

        /// <summary>
        /// Clears cache in BL.
        /// </summary>
        void ClearCache();

        /// <summary>
        ///     Drops all schema, data, etc. from specified database.
        /// </summary>
        /// <param name="database"></param>
        void DropStructures(Database database);

        /// <summary>
        ///     Stops BL.
        /// </summary>
        void Stop();

        /// <summary>
        /// Creates the database; DropStructures removes its schema and data again.
        /// </summary>
        void CreateDatabase(Database database);
    }
}
