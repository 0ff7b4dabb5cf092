namespace Ixritec.ApplicationLayer.Attachments
{
    using System;
    using System.IO;

    using Ixritec.ApplicationLayer.Attachments.Data;

    /// <summary>
    /// The file name to attachment type converter.
    /// </summary>
    internal class FileNameToAttachmentTypeConverter
    {
        #region CONSTANTS

        /// <summary>
        /// The doc file extension.
        /// </summary>
        private const string DocFileExtension = ".doc";

        /// <summary>
        /// The docx file extension.
        /// </summary>
        private const string DocxFileExtension = ".docx";

        /// <summary>
        /// The pdf file extension.
        /// </summary>
        private const string PdfFileExtension = ".pdf";

        /// <summary>
        /// The ppt file extension.
        /// </summary>
        private const string PptFileExtension = ".ppt";

        /// <summary>
        /// The pptx file extension.
        /// </summary>
        private const string PptxFileExtension = ".pptx";

        /// <summary>
        /// The rtf file extension.
        /// </summary>
        private const string RtfFileExtension = ".rtf";

        /// <summary>
        /// The txt file extension.
        /// </summary>
        private const string TxtFileExtension = ".txt";

        /// <summary>
        /// The zip file extension.
        /// </summary>
        private const string ZipFileExtension = ".zip";

        /// <summary>
        /// The xls file extension.
        /// </summary>
        private const string XlsFileExtension = ".xls";

        /// <summary>
        /// The xlsx file extension.
        /// </summary>
        private const string XlsxFileExtension = ".xlsx";

        /// <summary>
        /// The jpg image extension.
        /// </summary>
        private const string JpgImageExtension = ".jpg";

        /// <summary>
        /// The jpg image extension.
        /// </summary>
        private const string JpegImageExtentsion = ".jpeg";

        /// <summary>
        /// The png image extesion.
        /// </summary>
        private const string PngImageExntesion = ".png";
        #endregion

        #region PUBLIC METHODS AND OPERATORS

        /// <summary>
        /// The get attachment type.
        /// </summary>
        /// <param name="attachmentFileName">
        /// The attachment file name.
        /// </param>
        /// <returns>
        /// The <see cref="AttachmentType"/>.
        /// </returns>
        public AttachmentType GetAttachmentType(string attachmentFileName)
        {
            var type = AttachmentType.Unknown;

            // A null name skips the lookup and stays Unknown, since Path.GetExtension would return
            // null and ToLower would throw.
            if (attachmentFileName != null)
            {
                try
                {
                    // Lower-casing makes ".PDF" and ".pdf" match; ToLower uses the current
                    // culture, so the extension constants must stay plain ASCII.
                    var fileExtension = Path.GetExtension(attachmentFileName).ToLower();
                    // Only the last extension counts: "report.pdf.zip" maps to Zip, and a name
                    // without a dot gives an empty extension and falls to default.
                    switch (fileExtension)
                    {
                        case DocFileExtension:
                        case DocxFileExtension:
                            type = AttachmentType.Doc;
                            break;
                        case PdfFileExtension:
                            type = AttachmentType.Pdf;
                            break;
                        case PptFileExtension:
                        case PptxFileExtension:
                            type = AttachmentType.Ppt;
                            break;
                        case RtfFileExtension:
                            type = AttachmentType.Rtf;
                            break;
                        case XlsFileExtension:
                        case XlsxFileExtension:
                            type = AttachmentType.Xls;
                            break;
                        // Jpg, jpeg and png all map to one Image type; the same goes for the old
                        // and new Office formats above.
                        case JpgImageExtension:
                        case PngImageExntesion:
                        case JpegImageExtentsion:
                            type = AttachmentType.Image;
                            break;
                        case TxtFileExtension:
                            type = AttachmentType.Txt;
                            break;
                        case ZipFileExtension:
                            type = AttachmentType.Zip;
                            break;
                        default:
                            type = AttachmentType.Unknown;
                            break;
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    type = AttachmentType.Unknown;
                }
            }

            return type;
        }
        #endregion
    }
}
