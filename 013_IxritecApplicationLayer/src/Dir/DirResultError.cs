/*
 * One error entry, a code and its message, as listed in a result's Errors.
 */
namespace Ixritec.ApplicationLayer.Dir
{
    internal class DirResultError
    {
        internal int Code { get; set; }
        internal string Message { get; set; }
}
}
