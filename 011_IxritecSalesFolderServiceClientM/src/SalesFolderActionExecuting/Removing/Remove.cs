/*
 * Handles a remove request by deleting the storageRoot/fileId folder and everything in it, and
 * reports the result straight away. Each instance creates one EndBroadcastInfo set to RemoveOk and
 * then overwrites it as needed. A missing folder becomes RemoveFileNotFound with a localized
 * message, and any exception becomes RemoveFailed with the exception text.
 */
using System;
using System.Globalization;
using System.IO;
using Android.Content;
using Ixritec.SalesFolderService.Client.MonoAndroid.VisLocalization;

namespace Ixritec.SalesFolderService.Client.MonoAndroid.SalesFolderActionExecuting.Removing
{
    public class Remove : ISalesFolderAction
    {
        private readonly EndBroadcastInfo endBroadcastInfo;
        public Remove()
        {
            this.endBroadcastInfo = new EndBroadcastInfo(BroadcastAction.RemoveEnd)
            {
                ReturnCode = ReturnCode.RemoveOk
            };
        }
        public string[] GetStringMandatoryParamsNames()
        {
            return new string[] { ServiceStartExtraDataName.IntentId, ServiceStartExtraDataName.StorageRoot };
        }

        public string[] GetIntMandatoryParamsNames()
        {
            return new string[] { ServiceStartExtraDataName.FileId };
        }

        public EndBroadcastInfo Execute(Intent intent)
        {
            // The request id is set first, so a failure later in Execute still reports the right
            // id.
            this.endBroadcastInfo.IntentId = intent.GetStringExtra(ServiceStartExtraDataName.IntentId);
            var fileIdSubfolder = GetFileIdSubfolder(intent);
            if (FileIdSubfolderExists(fileIdSubfolder))
            {
                // The delete is recursive. Anything it throws, such as an access or IO error,
                // reaches HandleError through the executor.
                RemoveFolder(fileIdSubfolder);
            }
            else
            {
                this.endBroadcastInfo.ReturnCode = ReturnCode.RemoveFileNotFound;
                this.endBroadcastInfo.ReturnCodeDetails = Messages.RemoveFileNotFound;
            }
            return this.endBroadcastInfo;
        }

        public EndBroadcastInfo HandleError(Exception exception, Intent intent)
        {
            // The id can still be unset here when the executor's parameter check threw before
            // Execute ran, so it is read from the intent now.
            if (string.IsNullOrEmpty(this.endBroadcastInfo.IntentId))
            {
                this.endBroadcastInfo.IntentId = intent.GetStringExtra(ServiceStartExtraDataName.IntentId);
            }
            this.endBroadcastInfo.ReturnCode = ReturnCode.RemoveFailed;
            this.endBroadcastInfo.ReturnCodeDetails = exception.ToString();
            return this.endBroadcastInfo;
        }

        private static Boolean FileIdSubfolderExists(string fileIdSubfolder)
        {
            return Directory.Exists(fileIdSubfolder);
        }

        private static void RemoveFolder(string fileIdSubfolder)
        {
            Directory.Delete(fileIdSubfolder, true);
        }

        private static string GetFileIdSubfolder(Intent intent)
        {
            var storageRoot = intent.GetStringExtra(ServiceStartExtraDataName.StorageRoot);
            // Example: storageRoot "/data/files" with fileId 42 gives "/data/files/42". Invariant
            // culture keeps the number in plain digits.
            var fileId = intent.GetIntExtra(ServiceStartExtraDataName.FileId, Constants.UndefinedFileId).ToString(CultureInfo.InvariantCulture);
            return Path.Combine(storageRoot, fileId);
        }
    }
}
