using System;

namespace Ixritec.ApplicationLayer.Infrastructure
{
	/// <summary>
	/// Interface for providing the logging operation of an exception
	/// </summary>
	public interface IAnalyticsProvider
	{
		/// <summary>
		/// Logs an exception and its handling status
		/// </summary>
		/// <param name="exception">An exception to log</param>
		/// <param name="wasHandled">
		/// True, if the exception has been handled by an appropriate <see cref="Ixritec.ApplicationLayer.Common.Messages.Messaging"/> message
		/// <br/> False, if the exception has not been handled
		/// </param>
		void ProcessException(Exception exception, bool wasHandled);
	}
}
