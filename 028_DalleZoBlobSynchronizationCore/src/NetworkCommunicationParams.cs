/*
 * Settable holder for the client certificate and server credential passed to each storage call.
 */
using NC = DalleZo.Core.Interfaces.NetworkCommunication;

namespace DalleZo.BlobSynchronization.Core {

	public class NetworkCommunicationParams {

		public NC.ClientCertificate Certificate { get; set; }

		public NC.ServerCredential ServerCredential { get; set; }
	}
}
