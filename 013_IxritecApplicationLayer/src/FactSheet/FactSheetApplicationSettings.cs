/*
 * Saves and reads a printout file name for each fact sheet file name in the application settings.
 * Both methods build the key as the prefix, two underscores and the file name, so a name saved for
 * a file is found only under that exact file name.
 */
namespace Ixritec.ApplicationLayer.FactSheet
{
    internal class FactSheetApplicationSettings
    {
        private const string FactSheetFileNamePrefix = "FactSheetFileName";

        internal static void SavePrintoutFileName(string fileName, string printoutFileName)
        {
            var appSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();
            // For example, fileName "report.xml" gives the key "FactSheetFileName__report.xml".
            appSettings.SetSettingAsString(FactSheetFileNamePrefix + "__" + fileName, printoutFileName);
        }

        internal static string GetPrintoutFileName(string fileName)
        {
            var appSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();
            return appSettings.GetSettingAsString(FactSheetFileNamePrefix + "__" + fileName);
        }
    }
}
