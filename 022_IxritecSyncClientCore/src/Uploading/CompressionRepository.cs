/*
 * Checks whether a file begins with the gzip signature.
 */
using System;
using System.Threading;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.Sync.Client.Core.Uploading {
    class CompressionRepository {
        /// <summary>
        /// Определяет является ли переданый файл файлом архива(в формате .gz)
        /// </summary>
        internal static bool IsGZipHeader(IFile package) {
            Byte[] bytes = new Byte[4096];
            using(var stream = package.OpenStreamForReadAsync(new CancellationToken()).Result) {
                stream.ReadAsync(bytes, 0, bytes.Length).Wait();
            }

            // 31 and 139 are the two gzip magic bytes. The buffer is always 4096 long, so a file
            // shorter than two bytes leaves zeros that fail the comparison.
            return bytes.Length >= 2 && bytes[0] == 31 && bytes[1] == 139;
        }
    }
}
