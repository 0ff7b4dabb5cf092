/*
 * Maps a culture string to another culture string.
 */
namespace Ixritec.ApplicationLayer.Core
{
    public interface ICultureConverter
    {
        string Convert(string culture);
    }
}
