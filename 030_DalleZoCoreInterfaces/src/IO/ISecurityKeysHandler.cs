/*
 * Async string key-value store that can get, set, remove one key or remove all.
 */
using System.Threading.Tasks;

namespace DalleZo.Core.Interfaces.IO
{
    public interface ISecurityKeysHandler
    {
        Task<string> GetValueAsync(string key);
        Task SetValueAsync(string key, string value);
        Task RemoveValueAsync(string key);
        Task RemoveAllAsync();
    }
}
