using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.Android
{
  /// <summary>
  /// Settings stores kept in Android shared preferences: the default store, or one per group name.
  /// </summary>
  public class ApplicationSettingsFactory : IApplicationSettingsFactory
  {
    public IApplicationSettings Create()
    {
      return new ApplicationSettings();
    }

    public IApplicationSettings CreateWithGroup(string groupName)
    {
      return new ApplicationSettings(groupName);
    }
  }
}
