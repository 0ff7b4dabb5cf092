namespace AndroidRallatoService.Monitorings
{
    /// <summary>
    /// Kind of a queued upload request.
    /// </summary>
    internal enum UploadItemType
    {
        Scene,
        Monitoring,
        MetaData,
        SendMergedResult
    }
}
