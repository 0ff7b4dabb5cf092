using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.Core.Security
{
    /// <summary>
    /// Keeps the local database key in the platform's secure key store.
    /// </summary>
    public class DbKeyProvider
    {
        private const string DbKeyName = "DbKey";
        private readonly ISecurityKeysHandler _keyHandler;

        internal DbKeyProvider(ISecurityKeysHandler keyHandler)
        {
            _keyHandler = keyHandler;
        }

        /// <summary>
        /// Null or empty when no key is stored, that is when the database is not encrypted.
        /// </summary>
        public async Task<string> GetActualKeyAsync()
        {
            return await _keyHandler.GetValueAsync(DbKeyName);
        }

        public string GenerateNewKey()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        }

        /// <summary>
        /// Stores the key and reads it back; false when the store did not keep it.
        /// </summary>
        public async Task<bool> SetNewKeyAsync(string key)
        {
            await _keyHandler.SetValueAsync(DbKeyName, key);
            return (await _keyHandler.GetValueAsync(DbKeyName) ?? string.Empty) == key;
        }
    }
}
