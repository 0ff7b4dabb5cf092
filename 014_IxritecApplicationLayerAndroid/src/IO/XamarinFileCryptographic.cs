using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;
using Ixritec.ApplicationLayer.Core;
using System;
using System.Runtime.CompilerServices;
using System.IO;

namespace Ixritec.ApplicationLayer.Android.IO
{
    public class XamarinFileCryptographic : IFileCryptographic
    {
        // Salt and iv values must be unique but do not need to be kept secret, so they are set directly in the code here
        private const string salt = "<ENCRYPTION_SALT>";
        private const string  password = "<ENCRYPTION_PASSWORD>";

        /// <summary>
        /// Both methods use the same fixed password and salt. Changing either value makes files
        /// written earlier unreadable.
        /// </summary>
        public async Task EncryptAsync(IFile file, string content)
        {
            var encryptor = new AndroidAesEncryption();

            using (var fileStream = await file.OpenStreamForWriteAsync())
            {
                fileStream.Position = 0;

                var encryptedData = encryptor.Encrypt(content, password, salt);

                await fileStream.WriteAsync(encryptedData, 0, encryptedData.Length);
                await fileStream.FlushAsync();
            }
        }

        public async Task<string> DecryptAsync(IFile file)
        {
            var decryptor = new AndroidAesEncryption();

            // Reads through the path directly instead of through IFile, so the file must exist on
            // the local file system.
            var encryptedData = await System.IO.File.ReadAllBytesAsync(file.Path);
            return decryptor.Decrypt(encryptedData, password, salt);
        }
    }
}
