using System;
using Java.Security;

namespace Ixritec.Sync.Client.MonoAndroid.SyncInfoCreating
{
    /// <summary>
    /// Событие создания приватного ключа авторизации.
    /// </summary>
    public class PrivateKeyCreatedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the newly created authorization private key to event subscribers.
        /// </summary>
        public PrivateKeyCreatedEventArgs(IPrivateKey privateKey)
        {
            PrivateKey = privateKey;
        }

        /// <summary>
        /// Созданный приватный ключ
        /// </summary>
        public IPrivateKey PrivateKey { get; set; }
    }
}
