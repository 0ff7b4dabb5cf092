/*
 * Encrypts string content for an IFile and decrypts a file back to a string, both asynchronously.
 */
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.Core
{
    public interface IFileCryptographic
    {
        Task EncryptAsync(IFile file, string content);

        Task<string> DecryptAsync(IFile file);
    }
}
