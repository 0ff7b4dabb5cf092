/*
 * Exception type whose only constructor forwards a message and inner exception to Exception.
 */
using System;

namespace DalleZo.Core.Implementations.Android.NetworkCommunication
{
	public class ClientCertificateException : Exception
	{
		public ClientCertificateException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
