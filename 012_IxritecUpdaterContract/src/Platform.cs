/*
 * Enumerates the platform values Android, GlobalCfg and Win8.
 */
namespace Ixritec.Updater.Contract
{
    public enum Platform
    {
		Android,
		GlobalCfg,
		Win8
	}
}
