/*
 * Keeps a session GUID only in encrypted form through AndroidAesEncryption, with a new random
 * password and salt for each instance. GetValue decrypts it again on every call.
 */
using System;
using Ixritec.ApplicationLayer.Android;

namespace DalleZo.AndroidServices.Core
{
    public class UserSessionId
    {
        private readonly AndroidAesEncryption _encryption;
        private readonly byte[] _encryptedValue;
        private readonly string _pwd;
        private readonly string _salt;

        private UserSessionId(Guid value)
        {
            _encryption = new AndroidAesEncryption();
            // Password and salt live only in this object, so its encrypted bytes can be decrypted
            // only through it.
            _pwd = Guid.NewGuid().ToString();
            _salt = Guid.NewGuid().ToString();
            _encryptedValue = _encryption.Encrypt(value.ToString(), _pwd, _salt);
        }

        public static UserSessionId Create(Guid value)
        {
            return new UserSessionId(value);
        }

        public Guid GetValue()
        {
            // new Guid(string) throws FormatException unless the decrypted text is a valid GUID
            // string.
            return new Guid(_encryption.Decrypt(_encryptedValue, _pwd, _salt));
        }
    }
}
