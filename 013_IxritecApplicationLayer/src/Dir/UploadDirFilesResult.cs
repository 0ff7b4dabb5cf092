namespace Ixritec.ApplicationLayer.Dir
{
    /// <summary>
    /// An enumeration that expresses the result of dir files upload operations.
    /// </summary>
    public enum UploadDirFilesResult
    {
        /// <summary>
        /// All files were uploaded successfully.
        /// </summary>
        Successfully,

        /// <summary>
        /// A cancel operation has been requested.
        /// </summary>
        Canceled,

        /// <summary>
        /// An internet connection is not available.
        /// </summary>
        InternetNotAvailable,

        /// <summary>
        /// Upload failed.
        /// </summary>
        UploadFailed,

        /// <summary>
        /// One ore more files were not uploaded.
        /// </summary>
        SomeFilesNotUpload
    }
}
