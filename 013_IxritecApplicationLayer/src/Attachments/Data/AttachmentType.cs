namespace Ixritec.ApplicationLayer.Attachments.Data
{
    /// <summary>
    /// Explicit values 0 to 8. Unknown is last and is not 0.
    /// </summary>
    public enum AttachmentType
    {
        Doc = 0, /* DOC */
        Pdf = 1, /* PDF */
        Ppt = 2, /* PPT */
        Rtf = 3, /* RTF */
        Xls = 4, /* XLS */
        Image = 5, /* IMAGE */
        Txt = 6, /* TXT */
        Zip = 7, /* ZIP */
        Unknown = 8,
    }
}
