/*
 * Report function that reads a whole file, named by its first argument, into a byte array, for
 * example to embed an image. A missing file or denied access is logged and yields null; other I/O
 * errors propagate.
 */
using FlexCel.Report;
using System;
using System.IO;
using DalleZo.AndroidServices.Core;

namespace IntermecPrintingApp.Flexcel
{
    class FlexcelFileUserFunction : TFlexCelUserFunction
    {
        private readonly AndroidLogger _logger;
        internal FlexcelFileUserFunction(AndroidLogger logger)
        {
            _logger = logger;
        }

        public override object Evaluate(object[] parameters)
        {
            // The argument must be a string, or the cast throws.
            return this.GetFile((string)parameters[0]);
        }

        private byte[] GetFile(string filePath)
        {
            byte[] result = null;

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        fileStream.CopyTo(ms);
                    }
                    result = ms.ToArray();
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger.LogNotice(ex.ToString());
            }
            catch (FileNotFoundException ex)
            {
                // DirectoryNotFoundException is not a FileNotFoundException, so a missing folder
                // is not caught here and propagates.
                _logger.LogNotice(ex.ToString());
            }

            return result;
        }
    }
}
