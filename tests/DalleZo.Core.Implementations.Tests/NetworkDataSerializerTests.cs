/*
 * Checks that NetworkDataSerializer writes a sync request as XML declaring the contract namespace.
 * It also checks that reading the same stream back gives a request with equal values, down to its
 * enum and its dictionary entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DalleZo.Core.Implementations.NetworkCommunication;
using Ixritec.Sync.Contract;
using Xunit;

namespace DalleZo.Core.Implementations.Tests
{
    public class NetworkDataSerializerTests
    {
        [Fact]
        public void RoundTripsASyncContractInItsNamespace()
        {
            var request = new BeginSynchronizationRequest
            {
                SessionId = Guid.NewGuid(),
                UserId = "user1",
                SyncMode = SyncMode.ManualUploadOnly,
                SyncDefinition = "SD_default",
                Parameters = new Dictionary<string, string> { { "DeviceId", "d1" } }
            };
            var serializer = new NetworkDataSerializer();
            var stream = new MemoryStream();

            serializer.Serialize(stream, request);
            string xml = Encoding.UTF8.GetString(stream.ToArray());
            // Writing left the stream position at the end, so it must be rewound before
            // Deserialize can read anything.
            stream.Position = 0;
            var result = serializer.Deserialize<BeginSynchronizationRequest>(stream);

            // The root element must declare Definitions.Namespace as its default namespace.
            Assert.Contains("xmlns=\"" + Definitions.Namespace + "\"", xml);
            Assert.Equal(request.SessionId, result.SessionId);
            Assert.Equal(SyncMode.ManualUploadOnly, result.SyncMode);
            Assert.Equal("d1", result.Parameters["DeviceId"]);
        }
    }
}
