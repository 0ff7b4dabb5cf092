/*
 * Contract for sending one upload file in a session, with an optional package id.
 */
using System;

namespace Ixritec.Sync.Client.Core.Uploading.FileSending
{
    public interface IUploadFileSender
    {
        void Send(IUploadFile uploadFile, SyncInfo syncInfo, Guid sessionId, Guid? packageId);
    }
}
