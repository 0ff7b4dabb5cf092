/*
 * Turns a monitoring push notification into the response XML string. GetMonitoringResponseXml
 * reads the DirResult payload and branches on its Status. When Status is true, it posts a
 * MonitoringRequest to the server's GetMonitoring endpoint and renders the returned data through
 * MonitoringResponseXml. When Status is false, it renders only the ids and errors from the
 * notification. Network failures come back as the Exception in the tuple rather than being thrown.
 */
using System;
using DalleZo.AndroidServices.Core;
using DalleZo.AndroidServices.Core.Communication;
using DalleZo.Core.Implementations.Android.NetworkCommunication;
using DalleZo.Core.Implementations.NetworkCommunication;
using System.Xml.Linq;
using DalleZo.Dir.Contract;
using DalleZo.PushNotifications.Contract;
using System.IO;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace AndroidPushNotificationService.Monitorings
{
    /// <summary>
    /// Creates response xml string for specified push notifications message.
    /// </summary>
    internal class MonitoringXmlParser
    {
        /// <summary>
        /// Names of the notification's root element and of the children read from it.
        /// </summary>
        private const string RallatoResult = "DirResult";
        private const string MonitoringDefinition = "MonitoringDefinitionId";
        private const string MonitoringAnswer = "MonitoringAnswerId";
        private const string Status = "Status";
        private const string Errors = "Errors";

        /// <summary>
        /// Supplied by the caller and placed in every request sent.
        /// </summary>
        private readonly UserSessionId _userSessionId;
        /// <summary>
        /// Supplies the base URL, Android context, certificate alias and basic credentials for the
        /// POST.
        /// </summary>
        private readonly ConnectionInitSettings _connectionInitSettings;
        private readonly AndroidLogger _androidLogger;

        public MonitoringXmlParser(UserSessionId userSessionId, ConnectionInitSettings connectionInitSettings, AndroidLogger androidLogger)
        {
            _userSessionId = userSessionId;
            _connectionInitSettings = connectionInitSettings;
            _androidLogger = androidLogger;
        }

        /// <summary>
        /// Retrieves xml string with monitoring answers.
        /// Xml is represented by <see cref="MonitoringResponseXml"/> and converted to string.
        /// </summary>
        public Tuple<string, Exception> GetMonitoringResponseXml(string notification, Guid sessionId)
        {
            // The notification must be XML with a DirResult root; a missing element makes the
            // Value reads below throw instead of returning a tuple.
            var dirResult = XDocument.Parse(notification).Element(RallatoResult);

            Tuple<string, Exception> monitoringDataTuple;
            string monitoringDefId = dirResult.Element(MonitoringDefinition).Value;
            string monitoringAnsId = dirResult.Element(MonitoringAnswer).Value;
            string status = dirResult.Element(Status).Value;
            XElement errors = dirResult.Element(Errors);

            // bool.Parse accepts true or false in any letter case and throws on anything else.
            if (bool.Parse(status))
            {
                // The ids are parsed as integers only on this branch, so non-numeric ids throw
                // here but pass through unchanged on the negative branch.
                monitoringDataTuple = GetMonitoringPositiveResponseXml(sessionId, int.Parse(monitoringDefId), int.Parse(monitoringAnsId));
            }
            else
            {
                // No network call is made for a false status, so Item2 is always null on this
                // branch.
                monitoringDataTuple = new Tuple<string, Exception>(GetMonitoringNegativeResponseXml(monitoringDefId, monitoringAnsId, errors), null);
            }

            return monitoringDataTuple;
        }

        /// <summary>
        /// Returns XML with a null exception on success, or a null string with the exception from
        /// the POST.
        /// </summary>
        private Tuple<string, Exception> GetMonitoringPositiveResponseXml(Guid sessionId, int monitoringDefId, int monitoringAnsId)
        {
            Tuple<string, Exception> responseDataTuple;

            // The timestamp is the device's local time at the moment of sending.
            var request = new MonitoringRequest
            {
                UserSessionId = _userSessionId.GetValue(),
                SessionId = sessionId,
                MonitoringDefId = monitoringDefId,
                MonitoringAnsId = monitoringAnsId,
                TimeStamp = DateTime.Now
            };

            var monitoringResponseTuple = SendMonitoringRequest(request);

            // A null Item2 means the POST completed and Item1 holds the deserialized response.
            if (monitoringResponseTuple.Item2 == null)
            {
                MonitoringResponseXml monitoringResponseXml = new MonitoringResponseXml();
                responseDataTuple = new Tuple<string, Exception>(monitoringResponseXml.GetXmlAsString(monitoringResponseTuple.Item1),
                    null);
            }
            else
            {
                responseDataTuple = new Tuple<string, Exception>(null, monitoringResponseTuple.Item2);
            }
            return responseDataTuple;
        }

        private string GetMonitoringNegativeResponseXml(string monitoringDefId, string monitoringAnsId, XElement errors)
        {
            MonitoringResponseXml monitoringResponseXml = new MonitoringResponseXml();
            return monitoringResponseXml.GetXmlAsString(monitoringDefId, monitoringAnsId, errors);
        }

        private Tuple<MonitoringResponse, Exception> SendMonitoringRequest(MonitoringRequest monitoringRequest)
        {
            // The endpoint is a fixed service path appended to the configured base URL.
            var url = $"{_connectionInitSettings.Url}/WebConsole/Addons/DigitalImageRecognitionService/DigitalImageRecognitionService.svc/GetMonitoring";
            return Post<MonitoringResponse, MonitoringRequest>(monitoringRequest, url);
        }

        /// <summary>
        /// Serializes the request, posts it as text/xml and deserializes the body into TResponse;
        /// any failure inside the try is returned as Item2 with Item1 left at default.
        /// </summary>
        private Tuple<TResponse, Exception> Post<TResponse, TRequest>(TRequest requestData, string url)
        {
            TResponse response = default;
            Exception result = null;
            var networkClientFactory = new AndroidNetworkClientFactory();
            // The certificate lookup blocks on .Result and sits outside the try, so its failures
            // reach the caller wrapped in an AggregateException instead of being returned in the
            // tuple.
            var clientCertificate = new AndroidClientCertificateFactory(_connectionInitSettings.Context)
                .CreateAsync(_connectionInitSettings.CertificateAlias).Result;
            try
            {
                using (var client = networkClientFactory.Create(clientCertificate, _connectionInitSettings.BasicHttpCredentials))
                {
                    using (var stream = new MemoryStream())
                    {
                        var serializer = new NetworkDataSerializer();
                        serializer.Serialize(stream, requestData);

                        // Serialization leaves the position at the end of the stream, so it is
                        // rewound for the content to be read from the start.
                        stream.Seek(0, SeekOrigin.Begin);
                        var postData = new NetworkClientStreamContent(stream);

                        postData.ContentType = "text/xml";
                        using (var responseMessage = client.PostAsync(url, postData).Result)
                        {
                            // Anything this throws for the response status is caught below and
                            // returned as the exception.
                            responseMessage.EnsureSuccessStatusCode();
                            response = serializer.Deserialize<TResponse>(responseMessage.AsStreamForReadAsync().Result);
                            _androidLogger.LogInfo($"Post<TResponse, TRequest> status code = {responseMessage.StatusCode}, message = {response}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result = e;
            }

            return new Tuple<TResponse, Exception>(response, result);
        }
    }
}
