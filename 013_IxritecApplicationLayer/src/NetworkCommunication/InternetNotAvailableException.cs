using System;

namespace Ixritec.ApplicationLayer.NetworkCommunication
{
	/// <summary>
	/// Thrown when a request to a server is not sent because no network is available.
	/// </summary>
	public class InternetNotAvailableException : Exception
	{
	}
}
