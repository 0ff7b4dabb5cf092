/*
 * Exposes the process-wide BusinessLayerState singleton through the IBusinessLayerStateAlWrapper
 * interface. Each member forwards to BusinessLayerState.Instance without holding state of its own.
 * The wrapper adds only one thing: where the underlying call takes a logger, it supplies
 * ApplicationSessionContext.Instance.Logger, so callers never pass one.
 */
using Ixritec.ApplicationLayer.Core;
using Ixritec.BusinessLayer.Android;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing;
using Ixritec.BusinessLayer.Infrastructure.Printing;

namespace Ixritec.ApplicationLayer.Android
{
	using System;
	using DalleZo.Core.Implementations.Logging;

	public class AndroidBusinessLayerStateAlWrapper : IBusinessLayerStateAlWrapper
	{
			public bool IsStarted
			{
				get { return BusinessLayerState.Instance.IsStarted; }
			}

			public string PrintingConnectionString
			{
				get
				{
					return BusinessLayerState.Instance.PrintingConnectionString;
				}
			}

			/// <summary>
			/// Forwards every argument unchanged and inserts the session logger before the
			/// thread-check delegate. That logger is read at call time, so it must already exist in
			/// ApplicationSessionContext when Start runs.
			/// </summary>
			public void Start(
				string pathToDatabase,
				string key,
				IGeographicCoordinatesProvider geographicCoordinatesProvider,
				IDispatcher dispatcher,
				IPrintEngine printEngine,
				IExternalPricing externalPricing,
				Func<bool> checkSingleThreadAccesToDbFunc)
			{
				BusinessLayerState.Instance.Start(
					pathToDatabase,
					key,
					geographicCoordinatesProvider,
					dispatcher,
					printEngine,
					externalPricing,
					ApplicationSessionContext.Instance.Logger,
					checkSingleThreadAccesToDbFunc);
			}

			public void ClearCache()
			{
				BusinessLayerState.Instance.ClearCache();
			}

			public void DropStructures()
			{
				BusinessLayerState.Instance.DropStructures();
			}

			/// <summary>
			/// Unlike the parameterless overload, this one passes the session logger along with the
			/// target database.
			/// </summary>
			public void DropStructures(Database database)
			{
				BusinessLayerState.Instance.DropStructures(database, ApplicationSessionContext.Instance.Logger);
			}

			public void Stop()
			{
				BusinessLayerState.Instance.Stop();
			}

			public void CreateDatabase(Database database)
			{
				BusinessLayerState.Instance.CreateDatabase(database);
			}
    }
}
