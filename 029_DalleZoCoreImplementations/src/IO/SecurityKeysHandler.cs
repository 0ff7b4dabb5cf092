/*
 * Stores, reads and removes string secrets by key through Xamarin.Essentials SecureStorage,
 * exposing each operation as an awaitable task for ISecurityKeysHandler.
 */
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;
using Xamarin.Essentials;
using System;

namespace DalleZo.Core.Implementations.IO
{
    public class SecurityKeysHandler : ISecurityKeysHandler
    {
        public async Task<string> GetValueAsync(string key)
        {
            return await SecureStorage.GetAsync(key);
        }

        public async Task RemoveValueAsync(string key)
        {
            SecureStorage.Remove(key);
        }

        public async Task SetValueAsync(string key, string value)
        {
            await SecureStorage.SetAsync(key, value);
        }
        /// <summary>
        /// RemoveAllAsync clears every entry SecureStorage holds, not only the keys written through
        /// SetValueAsync.
        /// </summary>
        public async Task RemoveAllAsync()
        {
            SecureStorage.RemoveAll();
        }
    }
}
