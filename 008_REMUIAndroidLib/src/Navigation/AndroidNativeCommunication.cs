/*
 * Reports app events to native Android code as broadcasts limited to one package. Each broadcast's
 * action is "ixritec.oneCodebase.<event>", with extras attached. InitNativeCommunication must run
 * first. Until it supplies a non-null package name, every public method does nothing.
 * SubmitRirAsync is the heavy path: it gathers answer and scene-type ids and per-scene photo
 * counts, then builds an XML metadata document through GetXmlMonitoringMetaDataAsync before
 * sending. The other public methods await nothing, so they complete synchronously.
 */
using System;
using Android.Content;
using REMUI.Common.Navigation;
using REMUI.Modules.Monitorings;
using REMUI.Modules.Monitorings.Data;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Monitorings;
using DalleZo.Dir.Contract;
using Ixritec.ApplicationLayer;

namespace REMUI.Android.Lib.Navigation
{
    public class AndroidNativeCommunication : INativeCommunication
    {
        /// <summary>
        /// Each event constant below is joined to this prefix with a "." to form the action name.
        /// </summary>
        private const string OcbInformation = "ixritec.oneCodebase";
        private const string ChangeTargetGroup = "changePinnedTargetGroup";
        private const string RemoveRirScene = "removeRirScene";
        private const string SubmitRirMonitoring = "submitRirMonitoring";
        private const string ChangeGamification = "changeGamification";

        /// <summary>
        /// Used only to call SendBroadcast. It stays null until InitNativeCommunication runs.
        /// </summary>
        private Context _context;
        /// <summary>
        /// Also acts as the on/off switch. A null value makes IsAllowedSendInformation false and
        /// blocks every send.
        /// </summary>
        private string _packageName;

        internal void InitNativeCommunication(Context context, string packageName)
        {
            _context = context;
            _packageName = packageName;
        }

        public async Task ChangeTargetGroupAsync(int targetGroupUniqueId, bool pinned)
        {
            if (IsAllowedSendInformation())
            {
                // int.MinValue is sent as -1, and all other ids pass through unchanged. For
                // example, int.MinValue becomes -1, while 42 stays 42.
                targetGroupUniqueId = targetGroupUniqueId == int.MinValue ? -1 : targetGroupUniqueId;

                // Action names take the form "ixritec.oneCodebase.<event>", e.g.
                // "ixritec.oneCodebase.changePinnedTargetGroup".
                Intent intent = CreateIntent(OcbInformation + "." + ChangeTargetGroup);
                intent.PutExtra("TargetGroupId", targetGroupUniqueId);
                intent.PutExtra("TargetPinned", pinned);

                SendInformationToNative(intent);
            }
        }

        /// <summary>
        /// This event carries no extras. The receiver only learns that a change happened.
        /// </summary>
        public async Task GamificationChangedAsync()
        {
            if (IsAllowedSendInformation())
            {
                Intent intent = CreateIntent(OcbInformation + "." + ChangeGamification);
                SendInformationToNative(intent);
            }
        }

        public async Task RemoveRirSceneAsync(Guid sceneId)
        {
            if (IsAllowedSendInformation())
            {
                Intent intent = CreateIntent(OcbInformation + "." + RemoveRirScene);
                // The Guid is sent as its default string form rather than as bytes.
                intent.PutExtra("SceneId", sceneId.ToString());

                SendInformationToNative(intent);
            }
        }

        public async Task SubmitRirAsync(MonitoringDirSubmitResultData monitoringDirSubmitResultData)
        {
            // This is read before the package check, so a null argument throws even when sending
            // is disabled.
            var editableMonitoringAnswer = monitoringDirSubmitResultData.EditableMonitoringAnswer;
            if (IsAllowedSendInformation())
            {
                // Answers without an internal id are skipped without sending or logging anything.
                if (editableMonitoringAnswer.MonitoringAnswerInternalId.HasValue)
                {
                    var editableMonitoringSceneType = await editableMonitoringAnswer.GetEditableMonitoringSceneTypeAsync();

                    Intent intent = CreateIntent(OcbInformation + "." + SubmitRirMonitoring);
                    intent.PutExtra("MonitoringAnswerInternalId", editableMonitoringAnswer.MonitoringAnswerInternalId.Value);
                    intent.PutExtra("MonitoringSceneTypeInternalId", editableMonitoringSceneType.MonitoringSceneTypeInternalId);

                    foreach (Ixritec.ApplicationLayer.Monitorings.EditableMonitoringScene editableMonitoringScene in monitoringDirSubmitResultData.MonitoringScenes)
                    {
                        // Each scene adds one extra keyed by its Id, holding the total photo count
                        // across its rows. For example, scene 7 with rows of 2 and 3 photos gives
                        // "SceneData_7" = 5.
                        intent.PutExtra($"SceneData_{editableMonitoringScene.Id}", editableMonitoringScene.GetSceneRows().Sum(x => x.PhotosCount));
                    }

                    string xmlMonitoringMetaData = await GetXmlMonitoringMetaDataAsync(editableMonitoringAnswer, editableMonitoringSceneType, monitoringDirSubmitResultData.MonitoringScenes);
                    intent.PutExtra("MonitoringMetaData", xmlMonitoringMetaData);

                    // The notice is logged before the broadcast goes out, so it does not confirm
                    // delivery.
                    await ApplicationSessionContext.Instance.Logger.LogNoticeAsync("SubmitRirAsync MonitoringDirSubmitResultData send");

                    SendInformationToNative(intent);
                }
            }
        }

        /// <summary>
        /// SetPackage limits delivery to receivers in _packageName.
        /// </summary>
        private Intent CreateIntent(string actionName)
        {
            var intent = new Intent(actionName);
            intent.SetPackage(_packageName);

            return intent;
        }

        private void SendInformationToNative(Intent intent)
        {
            _context.SendBroadcast(intent);
        }

        private bool IsAllowedSendInformation()
        {
            return _packageName != null;
        }

        /// <summary>
        /// Builds a Monitoring root element holding the definition, answer, customer and scene-type
        /// ids, then a Scenes section, then a Products section. It returns the text from
        /// XDocument.ToString, which omits an XML declaration.
        /// </summary>
        private async Task<string> GetXmlMonitoringMetaDataAsync(EditableMonitoringAnswer editableMonitoringAnswer, EditableMonitoringSceneType editableMonitoringSceneType, List<EditableMonitoringScene> editableMonitoringScenes)
        {
            var xmlDoc = new XDocument();
            var elementMonitoring = new XElement("Monitoring");

            var elementMonitoringDefinitionId = new XElement("MonitoringDefinitionId", editableMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId);
            elementMonitoring.Add(elementMonitoringDefinitionId);

            // The caller has already checked HasValue, so this element carries the id.
            var elementMonitoringAnswerId = new XElement("MonitoringAnswerId", editableMonitoringAnswer.MonitoringAnswerInternalId);
            elementMonitoring.Add(elementMonitoringAnswerId);

            var elementCustomerId = new XElement("CustomerId", editableMonitoringAnswer.Customer.CustomerInternalId);
            elementMonitoring.Add(elementCustomerId);

            var elementMonitoringSceneTypeId = new XElement("SceneTypeId", editableMonitoringSceneType.MonitoringSceneTypeInternalId);
            elementMonitoring.Add(elementMonitoringSceneTypeId);

            var elementScenes = new XElement("Scenes");

            foreach (EditableMonitoringScene editableMonitoringScene in editableMonitoringScenes)
            {
                var elementScene = new XElement("Scene");

                var elementSceneId = new XElement("SceneId", editableMonitoringScene.Id);
                elementScene.Add(elementSceneId);

                var elementImages = new XElement("Images");

                foreach (var sceneRow in editableMonitoringScene.GetSceneRows())
                {
                    foreach (var scenePhoto in sceneRow.GetScenePhotos())
                    {
                        var elementImage = new XElement("Image");

                        var elementImageFilePath = new XElement("FilePath", scenePhoto.Photo.Path);
                        elementImage.Add(elementImageFilePath);

                        // A bool given to XElement is written as "true" or "false". Products below
                        // use 1 and 0 instead.
                        var elementImageIsCropped = new XElement("IsCropped", scenePhoto.IsCropped);
                        elementImage.Add(elementImageIsCropped);

                        // The photo's AxisX and AxisY are written under the names StitchX and
                        // StitchY.
                        var elementStitchX = new XElement("StitchX", scenePhoto.AxisX);
                        elementImage.Add(elementStitchX);

                        var elementStitchY = new XElement("StitchY", scenePhoto.AxisY);
                        elementImage.Add(elementStitchY);

                        elementImages.Add(elementImage);
                    }
                }

                // A stitched photo is appended after the individual images in the same Images
                // element. It carries only a FilePath.
                if (editableMonitoringScene.StitchedPhoto != null)
                {
                    var elementImage = new XElement("StitchedImage");

                    var elementImageFilePath = new XElement("FilePath", editableMonitoringScene.StitchedPhoto.Path);
                    elementImage.Add(elementImageFilePath);

                    elementImages.Add(elementImage);
                }

                elementScene.Add(elementImages);

                elementScenes.Add(elementScene);
            }

            elementMonitoring.Add(elementScenes);

            var elementProducts = new XElement("Products");

            // Products are fetched only after all scenes are serialized. This is the only await in
            // this method.
            var editableMonitoringAnswerDirSessionProducts = await editableMonitoringAnswer.GetDirSessionProductsAsync();
            foreach (var dirSessionProduct in editableMonitoringAnswerDirSessionProducts)
            {
                var elementProduct = new XElement("Product");

                var elementProductId = new XElement("ProductId", dirSessionProduct.Id);
                elementProduct.Add(elementProductId);

                // Flags are written as 1 or 0 rather than true or false.
                var elementProductIsListed = new XElement("IsListed", dirSessionProduct.IsListed ? 1 : 0);
                elementProduct.Add(elementProductIsListed);

                var elementProductExtending = new XElement("Extending", dirSessionProduct.Extending ? 1 : 0);
                elementProduct.Add(elementProductExtending);

                elementProducts.Add(elementProduct);
            }

            elementMonitoring.Add(elementProducts);

            xmlDoc.Add(elementMonitoring);
            return xmlDoc.ToString();
        }
    }
}
