/*
 * Upload settings stored encrypted beside each queued package; a null PackageSizeLimit makes the
 * Azure path use its 10 MiB default.
 */
namespace DalleZo.IssueReporter.Core.StorageServices
{
	using System;
	using DalleZo.Core.Interfaces.NetworkCommunication;

	public class StorageServiceData
	{
		public Guid UserSessionId { get; set; }

		public string BaseUrl { get; set; }

		public string ClientCertificateAlias { get; set; }

		public ServerCredential ServerCredential { get; set; }

		public bool AllowMobileConnection { get; set; }

		public long? PackageSizeLimit { get; set; }
	}
}
