/*
 * Response reading mode for GetAsync: Buffered, whose value is zero and so is the enum default, or
 * Streamed.
 */
namespace DalleZo.Core.Interfaces.NetworkCommunication
{
    public enum HttpCompletionOption
    {
        Buffered = 0,
        Streamed
    }
}
