/*
 * Contract for uploading a stream to the target described by NetworkParams, with a progress
 * callback and a way to cancel.
 */
using System;
using System.IO;
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Params;

namespace Ixritec.SalesFolderService.Client.Core.Uploading
{
    public interface IUploader
    {
        /// <summary>
        /// The callback takes two long values while the upload runs, and the bool result reports
        /// the outcome.
        /// </summary>
        Boolean Upload(NetworkParams networkParams, Stream source, Action<long, long> invokeProgressOfUpload);

        void Cancel();
    }
}
