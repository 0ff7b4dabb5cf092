/*
 * Names of the Intent extras that RemuiStartup reads to configure the backend. Every value except
 * ViewType comes from nameof, so each key's string equals its member name; for example PackageName
 * is "PackageName". ViewType is a literal with the same spelling. The app that builds the
 * launching Intent must use exactly these strings as its keys.
 */
namespace REMUI.Android.Lib.Infrastructure.Data;

public static class IntentParameterNames
{
    public const string ViewType = "ViewType";
    public const string PackageName = nameof(PackageName);
    public const string AuthenticationType = nameof(AuthenticationType);
    public const string IsAuthenticationOfflineModeEnabled = nameof(IsAuthenticationOfflineModeEnabled);
    public const string DatabasePath = nameof(DatabasePath);
    public const string ImagesAndDocumentsFolderPath = nameof(ImagesAndDocumentsFolderPath);
    public const string SalesFolderFolderPath = nameof(SalesFolderFolderPath);
    public const string GlobalConfigRootFolderPath = nameof(GlobalConfigRootFolderPath);
    public const string TokenData = nameof(TokenData);
    public const string Culture = nameof(Culture);
    public const string DeviceType = nameof(DeviceType);
    public const string AccessKey = nameof(AccessKey);
}
