/*
 * Supplies the configured map service token as a string.
 */
namespace Ixritec.ApplicationLayer.Core
{
    internal interface IConfigurationProvider
    {
        string MapServiceTokenConfiguration { get; }
    }
}
