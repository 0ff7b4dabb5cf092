/*
 * Exposes the map service token configuration of the MapServiceTokenProvider singleton through
 * IConfigurationProvider.
 */
using Ixritec.BusinessLayer.Configurations;

namespace Ixritec.ApplicationLayer.Core
{
    class ConfigurationProvider : IConfigurationProvider
    {
        public string MapServiceTokenConfiguration => MapServiceTokenProvider.Instance.MapServiceTokenConfiguration;
    }
}
