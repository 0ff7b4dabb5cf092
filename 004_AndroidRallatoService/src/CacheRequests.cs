/*
 * Keeps a queue of pending upload requests on the device in two forms: one XML file in the
 * personal folder, and an in-memory list of UploadItem objects built from it. The constructor
 * loads the file, or creates an empty root, and turns each cached element of the four known kinds
 * into an item. The Add methods parse incoming XML and stamp it with generated ids and UTC
 * timestamps. They append it under the root, save the file, and only then add the matching item to
 * the list. The Remove methods drop the item from the list and delete the element found by an id,
 * saving after each change; two static locks guard the document and the list separately.
 */
using System.Diagnostics.CodeAnalysis;

namespace AndroidRallatoService;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DalleZo.AndroidServices.Core;
using DalleZo.BlobSynchronization.Core;
using DalleZo.AndroidServices.Core.IntermediateResults;
using AndroidRallatoService.Monitorings;

using Android.Util;

internal class CacheRequests
{
    /// <summary>
    /// These names are used both to write cached elements and to find them again, so renaming one
    /// makes elements already in an existing file invisible to the constructor and the Remove
    /// methods.
    /// </summary>
    internal const string ElementUploadRequests = "UploadRequests";
    internal const string ElementUploadScene = "UploadScene";
    internal const string ElementSubmitMonitoring = "SubmitMonitoring";
    internal const string ElementMetaDataMonitoring = "MonitoringMetaData";
    internal const string ElementMetaDataRequestAsString = "RequestAsString";
    internal const string ElementSendMergedResult = "SendMergedResult";

    /// <summary>
    /// Static, so every instance serializes document changes and file writes through this one lock,
    /// even though each instance holds its own _document.
    /// </summary>
    private static readonly object _documentFileLock = new();
    /// <summary>
    /// Also static; it guards _requests, and callers that change the list take it around
    /// PrivateRequests.
    /// </summary>
    private static readonly object _requestsLock = new();
    private readonly List<UploadItem> _requests;
    private readonly AndroidLogger _logger;
    /// <summary>
    /// Its root is always an ElementUploadRequests element, either parsed or created by
    /// InitDocument; every Add relies on First() finding it.
    /// </summary>
    private XDocument _document;
    private readonly string _filename;
    private readonly UserSessionId _userSessionId;
    private readonly int _deviceId;


    /// <summary>
    /// A file that exists but is empty is deleted and replaced by a fresh root. Non-empty text that
    /// is not XML makes XDocument.Parse throw, so no instance is built.
    /// </summary>
    internal CacheRequests(UserSessionId userSessionId, int deviceId, AndroidLogger androidLogger)
    {
        _userSessionId = userSessionId;
        _deviceId = deviceId;
        _logger = androidLogger;
        var documentBaseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        _filename = Path.Combine(documentBaseDirectory, "UploadRequests.xml");
        if (File.Exists(_filename))
        {
            lock (_documentFileLock)
            {
                using var sr = new StreamReader(_filename);
                var inhalt = sr.ReadToEnd();
                if (string.IsNullOrEmpty(inhalt))
                {
                    File.Delete(_filename);
                    InitDocument();
                }
                else
                    _document = XDocument.Parse(inhalt);
            }
        }
        else
            InitDocument();
        // The list is rebuilt kind by kind: scenes, submit monitorings, metadata, merged results.
        // After a restart its order follows this grouping rather than the order in which requests
        // were added.
        _requests = [];
        foreach (var elementUploadScene in _document.Descendants(ElementUploadRequests).Descendants(ElementUploadScene))
        {
            // SceneId is written by AddUploadScene; if the attribute is missing, the null value
            // reaches the Guid constructor and it throws.
            var sceneId = new Guid(elementUploadScene.Attribute("SceneId")?.Value!);
			// Here the item gets the whole UploadScene wrapper text, while AddUploadScene passes
			// the unwrapped scene document text; the same holds for the two monitoring kinds
			// below.
			var us = new UploadScene(userSessionId, elementUploadScene.ToString(), sceneId);
            _requests.Add(us);
        }
        foreach (var elementSubmitMonitoring in _document.Descendants(ElementUploadRequests).Descendants(ElementSubmitMonitoring))
        {
            var sm = new SubmitMonitoring(userSessionId, deviceId, elementSubmitMonitoring.ToString(), _logger);
            _requests.Add(sm);
        }
        foreach (var elementMetaDataMonitoring in _document.Descendants(ElementUploadRequests).Descendants(ElementMetaDataMonitoring))
        {
            var md = new UploadMetaData(userSessionId, deviceId, elementMetaDataMonitoring.ToString(), _logger);
            _requests.Add(md);
        }
        foreach (var elementSendMergedResult in _document.Descendants(ElementUploadRequests).Descendants(ElementSendMergedResult))
        {
            var smd = new UploadSendMergedResult(userSessionId, elementSendMergedResult.ToString());
            _requests.Add(smd);
        }

    }

    /// <summary>
    /// The lock covers only handing out the reference; the returned list is the live one, so every
    /// mutation below takes _requestsLock again (Monitor locks are reentrant, so the nesting in
    /// GetRequests is fine).
    /// </summary>
    private List<UploadItem> PrivateRequests
    {
        get
        {
            lock (_requestsLock)
                return _requests;
        }
    }

    /// <summary>
    /// Returns a shallow copy, so callers can enumerate it while the Remove methods change the live
    /// list; the items themselves are shared.
    /// </summary>
    internal List<UploadItem> GetRequests()
    {
        lock (_requestsLock)
            return [.. PrivateRequests];
    }

    
    /// <summary>
    /// The parsed XML must contain a SessionInfo element, or First throws before anything is cached
    /// or saved.
    /// </summary>
    internal void AddSubmitMonitoring(string xmlText)
    {
        var monitoringDocument = XDocument.Parse(xmlText);
        var element = new XElement(ElementSubmitMonitoring);
        element.Add(monitoringDocument.Root!);
        var sessionInfo = element.Descendants("SessionInfo").First();
        var sessionTimeStamp = new XAttribute("SessionTimeStamp", DateTime.UtcNow);
        sessionInfo.Add(sessionTimeStamp);
        
        lock (_documentFileLock)
        {
            // The document is saved inside the lock, so the file and _document change together.
            // The list is updated afterwards under the other lock, so for a moment the file holds
            // a request the list does not.
            _document.Descendants(ElementUploadRequests).First().Add(element);
            _document.Save(_filename);
        }
        var submitMonitoring = new SubmitMonitoring(_userSessionId, _deviceId, monitoringDocument.ToString(), _logger);
		lock (_requestsLock)
			PrivateRequests.Add(submitMonitoring);
    }

    /// <summary>
    /// Each Image under SceneInfo/Images gets a new PhotoId, which RemoveUploadScenePhoto later
    /// matches. The SceneId on the wrapper is what GetUploadSceneElement matches.
    /// </summary>
    internal void AddUploadScene(string xmlText)
    {
        var usGuid = Guid.NewGuid();
        var uploadSceneDocument = XDocument.Parse(xmlText);
        // diverse Guids für die Fotos der Szene anfügen
        foreach (var image in uploadSceneDocument.Descendants("SceneInfo").Descendants("Images").Descendants("Image"))
        {
            var guidPhotoId = new XAttribute("PhotoId", Guid.NewGuid());
            image.Add(guidPhotoId);
        }
        var uploadSceneElement = new XElement(ElementUploadScene);
        uploadSceneElement.Add(uploadSceneDocument.Root!);
        var guidAttribute = new XAttribute("SceneId", usGuid);
        uploadSceneElement.Add(guidAttribute);
        // cache correct sythesized Scene
        lock (_documentFileLock)
        {
            _document.Descendants(ElementUploadRequests).First().Add(uploadSceneElement);
            _document.Save(_filename);
        }
		var us = new UploadScene(_userSessionId, uploadSceneDocument.ToString(), usGuid);
		lock (_requestsLock)
			PrivateRequests.Add(us);
    }

    /// <summary>
    /// Requires a Monitoring element, otherwise First throws. A SessionId whose text parses as a
    /// Guid is kept as MonitoringSessionId; a missing or unparseable one, e.g. "abc", leaves the
    /// freshly generated Guid in place.
    /// </summary>
    internal void AddMetaData(string xmlText)
    {
        _logger.LogNotice("AddMetaData", []);
        var monitoringMetaDataDocument = XDocument.Parse(xmlText);
        var monitoringElement = monitoringMetaDataDocument.Descendants("Monitoring").First();
        var monitoringSessionId = Guid.NewGuid();
        var monoitoringId = monitoringMetaDataDocument.Descendants("SessionId").FirstOrDefault();
        if (monoitoringId != null && Guid.TryParse(monoitoringId.Value, out var monId))
        {
            monitoringSessionId = monId;
        }
        var monitoringSessionIdAttribute = new XAttribute("MonitoringSessionId", monitoringSessionId);
        monitoringElement.Add(monitoringSessionIdAttribute);
        var timeStamp = new XAttribute("SessionTimeStamp", DateTime.UtcNow);
        monitoringElement.Add(timeStamp);
        _logger.LogNotice("AddMetaData SessionId : " + monitoringSessionId.ToString(), []);
        var scenesElement = monitoringElement.Descendants("Scenes").FirstOrDefault();
        // Without a Scenes element, the Monitoring element itself is walked as the single scene,
        // as in GetImagesElements. Only the first Scenes element is used here.
        var scenes = scenesElement == null ? [monitoringElement] : scenesElement.Descendants("Scene").ToArray();
        // Example: two scenes, each with three Image elements and one StitchedImage, give
        // TotalPhotos 8. Only the first StitchedImage of a scene is counted and given a PhotoId.
        int photoCounter = 0;
        foreach (var scene in scenes)
        {
            foreach (var image in scene.Descendants("Images").Descendants("Image"))
            {
                var guidPhotoId = new XAttribute("PhotoId", Guid.NewGuid());
                image.Add(guidPhotoId);
                photoCounter += 1;
            }
            var stitchedImage = scene.Descendants("Images").Descendants("StitchedImage").FirstOrDefault();
            if (stitchedImage != null)
            {
                var guidPhotoId = new XAttribute("PhotoId", Guid.NewGuid());
                stitchedImage.Add(guidPhotoId);
                photoCounter += 1;
            }
        }
        _logger.LogNotice("AddMetaData Photo count : " + photoCounter.ToString(), []);
        var photoCounterAtt = new XAttribute("TotalPhotos", photoCounter);
        monitoringElement.Add(photoCounterAtt);
        var metaDataElement = new XElement(ElementMetaDataMonitoring);
        metaDataElement.Add(monitoringMetaDataDocument.Root!);
        
        lock (_documentFileLock)
        {
            _document.Descendants(ElementUploadRequests).First().Add(metaDataElement);
            _document.Save(_filename);
        }
        _logger.LogNotice("AddMetaData create  UploadMetaData", []);
        var md = new UploadMetaData(_userSessionId, _deviceId, monitoringMetaDataDocument.ToString(), _logger);
        lock (_requestsLock)
            PrivateRequests.Add(md);
    }

    /// <summary>
    /// Finds the cached metadata element by matching the text of its first MonitoringAnswerId
    /// against the item's id; First throws when none matches. Each call appends another
    /// RequestAsString child, and GetSendMetaDataRequestAsString reads only the first, so the
    /// earliest stored value is what is returned.
    /// </summary>
    internal void SetSendMetaDataRequestAsString(string sendMetaDataRequest, UploadMetaData uploadMetaData)
    {
        lock (_documentFileLock)
        {
            var uploadRequestElement = _document.Descendants(ElementUploadRequests).Descendants(ElementMetaDataMonitoring).First(x => x.Descendants("Monitoring").First().Descendants("MonitoringAnswerId").First().Value.Equals(uploadMetaData.MonitoringAnswerId.ToString()));
            var element = new XElement(ElementMetaDataRequestAsString);
            element.Value = sendMetaDataRequest;
            uploadRequestElement.Add(element);
            _document.Save(_filename);
        }
    }

    /// <summary>
    /// SessionId must parse as a Guid, or Guid.Parse throws before anything is cached.
    /// </summary>
    internal void AddSendMergedResult(string xmlText)
    {
        _logger.LogNotice("AddSendMergedResult", []);
        var sendMergedResultDocument = XDocument.Parse(xmlText);
        var sessionId = Guid.Parse(sendMergedResultDocument.Descendants("SessionId").First().Value);
        var element = new XElement(ElementSendMergedResult);
        element.Add(sendMergedResultDocument.Root!);

        lock (_documentFileLock)
        {
            _document.Descendants(ElementUploadRequests).First().Add(element);
            _document.Save(_filename);
        }
        // The intermediate result is removed only after the merged result has been saved to the
        // file, so a failed save leaves the intermediate copy in place.
        new IntermediateResultStore(_logger).RemoveIntermediateResult(sessionId);
        _logger.LogNotice($"AddSendMergedResult create UploadSendMergedResultData - {element}", []);
        var md = new UploadSendMergedResult(_userSessionId, element.ToString());
        lock (_requestsLock)
            PrivateRequests.Add(md);
    }

    /// <summary>
    /// Returns null when no RequestAsString has been stored yet, but throws when no metadata
    /// element matches the item's MonitoringAnswerId.
    /// </summary>
    internal string? GetSendMetaDataRequestAsString(UploadMetaData uploadMetaData)
    {
        string? result = null;
        lock (_documentFileLock)
        {
            var uploadRequestElements = _document.Descendants(ElementUploadRequests).Descendants(ElementMetaDataMonitoring).First(x => x.Descendants("Monitoring").First().Descendants("MonitoringAnswerId").First().Value.Equals(uploadMetaData.MonitoringAnswerId.ToString()));
            result = uploadRequestElements.Descendants(ElementMetaDataRequestAsString).FirstOrDefault()?.Value;
        }
        return result;
    }

    /// <summary>
    /// Every id in the list becomes a key, with null when no pending UploadMetaData carries it. A
    /// duplicate id makes Dictionary.Add throw.
    /// </summary>
    internal Dictionary<int, UploadMetaData?> GetUploadMetaData(string monitringAnsIdsXmlString)
    {
        var result = new Dictionary<int, UploadMetaData?>();
        var monitoringAnswerIdsXml = new MonitoringAnswerIdsXml(monitringAnsIdsXmlString);
        var monitringAnsIds = monitoringAnswerIdsXml.GetMonitoringAnswerIdList();
        var requests = GetRequests();
        foreach (var id in monitringAnsIds)
        {
            result.Add(id, requests.FirstOrDefault(x => x is UploadMetaData && ((UploadMetaData)x).MonitoringAnswerId == id) as UploadMetaData);
        }
        return result;
    }

    /// <summary>
    /// A null string removes nothing. Otherwise scenes and submit monitorings whose answer id is
    /// not listed are removed; e.g. with the list {5}, a scene for answer 7 goes. Metadata and
    /// merged results are never touched here.
    /// </summary>
    internal void RemoveRequestsIfNeeded(string? monitringAnsIdsXmlString)
    {
        if(monitringAnsIdsXmlString is not null)
        {
            var monitoringAnswerIdsXml = new MonitoringAnswerIdsXml(monitringAnsIdsXmlString);
            var monitringAnsIds = monitoringAnswerIdsXml.GetMonitoringAnswerIdList();
            foreach (var item in GetRequests())
            {
                // A scene whose id is in the list falls into the else branch and fails its
                // SubmitMonitoring type test, so it stays.
                if (item is UploadScene uploadScene && !monitringAnsIds.Contains(uploadScene.MonitoringAnswerId))
                {
                    RemoveUploadScenes(uploadScene);
                }
                else
                {
                    if (item is SubmitMonitoring submitMonitoring && !monitringAnsIds.Contains(submitMonitoring.GetSendSessionInfoRequest().MonitoringAnsId))
                    {
                        RemoveSubmitMonitoring(submitMonitoring);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The item leaves the list before its element is searched for. If First finds no element with
    /// the same MonitoringAnswerId under the first SessionInfo, it throws with the list already
    /// changed and ClearCache not reached.
    /// </summary>
    internal void RemoveSubmitMonitoring(SubmitMonitoring submitMonitoring)
    {
        lock (_requestsLock)
            PrivateRequests.Remove(submitMonitoring);
        lock (_documentFileLock)
        {
            _document.Descendants(ElementUploadRequests).Descendants(ElementSubmitMonitoring).First(x => x.Descendants("SessionInfo").First().Descendants("MonitoringAnswerId").First().Value.Equals(submitMonitoring.MonitoringAnswerId.ToString())).Remove();
            _document.Save(_filename);
        }
        submitMonitoring.ClearCache();
    }

    /// <summary>
    /// Same order as RemoveSubmitMonitoring: list, then file element by SceneId, then the item's
    /// own cache.
    /// </summary>
    internal void RemoveUploadScenes(UploadScene uploadScene)
    {
        lock (_requestsLock)
            PrivateRequests.Remove(uploadScene);
        lock (_documentFileLock)
        {
            GetUploadSceneElement(uploadScene).Remove();
            _document.Save(_filename);
        }
        uploadScene.ClearCache(); 
    }

    /// <summary>
    /// The photo list on the scene is changed without _requestsLock. The Image element is found by
    /// the PhotoId that AddUploadScene assigned.
    /// </summary>
    internal void RemoveUploadScenePhoto(UploadScene uploadScene, UploadScenePhoto uploadScenePhoto)
    {
        uploadScene.UploadScenePhotos.Remove(uploadScenePhoto);
        lock (_documentFileLock)
        {
            GetUploadSceneElement(uploadScene).Descendants("SceneInfo").Descendants("Images").Descendants("Image").First(x => x.Attribute("PhotoId").Value.Equals(uploadScenePhoto.UploadScenePhotoRequest.PhotoId.ToString())).Remove();
            _document.Save(_filename);
        }
    }

    /// <summary>
    /// Stitched photos are looked up among StitchedImage elements and all others among Image
    /// elements, across every scene GetImagesElements returns.
    /// </summary>
    internal void RemoveUploadMetaDataPhoto(UploadMetaData uploadMetaData, BlobDirPhoto blobDirPhoto)
    {
        uploadMetaData.Photos.Remove(blobDirPhoto);
        lock (_documentFileLock)
        {
            var uploadRequestElement = _document.Descendants(ElementUploadRequests).Descendants(ElementMetaDataMonitoring).First(x => x.Descendants("Monitoring").First().Descendants("MonitoringAnswerId").First().Value.Equals(uploadMetaData.MonitoringAnswerId.ToString()));
            if (blobDirPhoto is BlobDirStitchedPhoto)
            {
                GetImagesElements(uploadRequestElement, "StitchedImage").First(x => x.Attribute("PhotoId").Value.Equals(blobDirPhoto.PhotoId.ToString())).Remove();
            }
            else
            {
                GetImagesElements(uploadRequestElement, "Image").First(x => x.Attribute("PhotoId").Value.Equals(blobDirPhoto.PhotoId.ToString())).Remove();
            }
            _document.Save(_filename);
        }
    }

    /// <summary>
    /// WasUploaded is set before the cached element is searched for, so it stays set even if First
    /// throws.
    /// </summary>
    internal void RemoveUploadMetaData(UploadMetaData uploadMetaData)
    {
        lock (_requestsLock)
            PrivateRequests.Remove(uploadMetaData);
        uploadMetaData.WasUploaded = true;
        lock (_documentFileLock)
        {
            _document.Descendants(ElementUploadRequests).Descendants(ElementMetaDataMonitoring).First(x => x.Descendants("Monitoring").First().Descendants("MonitoringAnswerId").First().Value.Equals(uploadMetaData.MonitoringAnswerId.ToString())).Remove();
            _document.Save(_filename);
        }
    }

    /// <summary>
    /// Matches on the SessionId inside the first MergedResult element, so the cached merged-result
    /// document is expected to have that element.
    /// </summary>
    internal void RemoveMergedResult(UploadSendMergedResult uploadSendMergedResult)
    {
        lock (_requestsLock)
            PrivateRequests.Remove(uploadSendMergedResult);
        lock (_documentFileLock)
        {
            _document.Descendants(ElementUploadRequests).Descendants(ElementSendMergedResult).First(x => x.Descendants("MergedResult").First().Descendants("SessionId").First().Value.Equals(uploadSendMergedResult.SessionId.ToString())).Remove();
            _document.Save(_filename);
        }
    }

    /// <summary>
    /// Metadata and merged-result requests for the same answer id are left in place; scenes go
    /// before submit monitorings.
    /// </summary>
    internal void RemoveAllRequestsForMonitoringAnswer(int monitoringAnswerId)
    {
        // The Type check comes before the cast, so the cast only sees items of the right type.
        // GetRequests is a copy, so the matches can be removed from the list while it is walked.
        foreach (UploadScene uploadScene in GetRequests().Where(x => x.Type == UploadItemType.Scene && ((UploadScene)x).MonitoringAnswerId == monitoringAnswerId))
        {
            RemoveUploadScenes(uploadScene);
        }
        foreach (SubmitMonitoring submitMonitoring in GetRequests().Where(x => x.Type == UploadItemType.Monitoring && ((SubmitMonitoring)x).GetSendSessionInfoRequest().MonitoringAnsId == monitoringAnswerId))
        {
            RemoveSubmitMonitoring(submitMonitoring);
        }
    }

    /// <summary>
    /// Both sides use the default "D" Guid text, which is also how XAttribute wrote SceneId, so a
    /// cached scene matches its own UploadScene.
    /// </summary>
    private XElement GetUploadSceneElement(UploadScene uploadScene)
    {
        return _document.Descendants(ElementUploadRequests).Descendants(ElementUploadScene).First(x => x.Attribute("SceneId").Value.Equals(uploadScene.SceneId.ToString()));
    }

    /// <summary>
    /// Only builds the root in memory; the file is first written by the next Add.
    /// </summary>
    private void InitDocument()
    {
        _document = new XDocument();
        _document.Add(new XElement(ElementUploadRequests));
    }

    /// <summary>
    /// Unlike AddMetaData, this walks every Scenes element, and falls back to the wrapper element
    /// itself when there is none, so photos with or without a Scenes level are found.
    /// </summary>
    private static  IEnumerable<XElement> GetImagesElements(XElement metaDataMonitoringElement, string imageElementName)
    {
        var result = new List<XElement>();
        var scenes = metaDataMonitoringElement.Descendants("Scenes").ToList();
        var referenceScenes = scenes.Any() ? scenes : [metaDataMonitoringElement];
        foreach (var scene in referenceScenes)
        {
            var imagesElements = scene.Descendants("Images").Descendants(imageElementName);
            result.AddRange(imagesElements);
        }
        return result;
    }
}
