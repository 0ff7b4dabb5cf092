/*
 * Gives Android code one entry point to the business layer. When starting, it opens a SQLite
 * connection for the database path. Start, stop, cache and schema calls, the started flag and the
 * printing connection string are all forwarded to the shared BusinessLayerStateInternal instance.
 */
namespace Ixritec.BusinessLayer.Android
{
    using System;
    using DalleZo.Core.Implementations.Android.SQLiteDatabase;
    using DalleZo.Core.Implementations.Logging;
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;
    using Infrastructure.Pricing;
    using Infrastructure.Printing;

    /// <summary>
    /// The Android entry to the business layer: opens the SQLite database file and hands it to
    /// BusinessLayerStateInternal.
    /// </summary>
    public class BusinessLayerState
    {
        /// <summary>
        /// Created on the first read of Instance. The object holds no state of its own, and every
        /// member forwards to BusinessLayerStateInternal.
        /// </summary>
        private static BusinessLayerState _instance;

        public static BusinessLayerState Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BusinessLayerState();
                }

                return _instance;
            }
        }

        public bool IsStarted
        {
            get { return BusinessLayerStateInternal.Instance.IsStarted; }
        }

        public string PrintingConnectionString
        {
            get { return BusinessLayerStateInternal.Instance.PrintingConnectionString; }
        }

        /// <summary>
        /// Opens the connection from the same path that is also passed on, and tags the start with
        /// PlatformType.Android; the key and the other services go through unchanged.
        /// </summary>
        public void Start(string pathToDatabase, string key, IGeographicCoordinatesProvider geographicCoordinatesProvider, IDispatcher dispatcher,
            IPrintEngine printEngine, IExternalPricing externalPricing, Logger logger, Func<bool> checkSingleThreadAccesToDbFunc)
        {
            BusinessLayerStateInternal.Instance.Start(pathToDatabase, new SQLiteConnection(pathToDatabase), key, geographicCoordinatesProvider,
                dispatcher, printEngine, externalPricing, logger, checkSingleThreadAccesToDbFunc, PlatformType.Android);
        }

        public void ClearCache()
        {
            BusinessLayerStateInternal.Instance.ClearCache();
        }

        public void DropStructures()
        {
            BusinessLayerStateInternal.Instance.DropStructures();
        }

        /// <summary>
        /// Unlike the parameterless overload, this one works on the given database and logger.
        /// </summary>
        public void DropStructures(Database database, Logger logger)
        {
            BusinessLayerStateInternal.Instance.DropStructures(database, logger);
        }

        public void Stop()
        {
            BusinessLayerStateInternal.Instance.Stop();
        }

        public void CreateDatabase(Database database)
        {
            BusinessLayerStateInternal.Instance.CreateDatabase(database);
        }
    }
}
