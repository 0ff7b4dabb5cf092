// Stand-in for REMUI.Common's infrastructure contracts that the Android library implements and calls.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;
using REMUI.Common.Infrastructure.Web.Data;

namespace REMUI.Common
{
    public interface IBasePage
    {
    }
}

namespace REMUI.Common.Infrastructure
{
    /// <summary>
    /// Registers the platform's services; AppInitializer runs it during InitAsync.
    /// </summary>
    public interface IPlatformInitializer
    {
        Task InitAsync();
    }

    public interface IScreenInfo
    {
        double Height { get; }

        double Width { get; }

        double SafeAreaTopInset { get; }

        double SafeAreaBottomInset { get; }
    }
}

namespace REMUI.Common.Infrastructure.Web
{
    public interface ICoreState
    {
        bool IsStarted { get; }
    }

    public interface IHttpClientFactory
    {
        HttpClient Create();
    }

    public interface IPlatform
    {
        PlatformType Type { get; }
    }

    public interface IFileGetter
    {
        Task<IFile> GetFileAsync(string filePath);
    }
}

namespace REMUI.Common.Infrastructure.Web.Data
{
    public enum PlatformType
    {
        Android
    }

    /// <summary>
    /// The web UI's entry views; the launching app names one in the ViewType extra.
    /// </summary>
    public enum ViewType
    {
        Dashboard,
        Activities,
        Customers,
        CustomerDetail,
        Monitoring,
        Orders,
        Products,
        SalesFolder,
        Settings
    }
}

namespace REMUI.Common.Pages
{
    public interface IRemuiBasePage
    {
    }

    public interface IRemuiBasePageFactory
    {
        Task<IRemuiBasePage> GetWebPageAsync(ViewType viewType, System.Collections.Generic.Dictionary<string, object> parameters);
    }
}

namespace REMUI.Common.Media
{
    public interface ICamera
    {
    }
}

namespace REMUI.Common.Navigation
{
    public interface INativeNavigation
    {
    }

    public interface INativeCommunication
    {
    }

    public interface IFormsNavigation
    {
        Task NavigateBackAsync(int count = 1);

        Task<IBasePage> GetCurrentPageAsync();
    }

    public interface INavigationResultSetter
    {
        Task SetASync(int resultCode);
    }

    /// <summary>
    /// Raised when the web UI hands over to a native screen; the flag asks to stop the backend
    /// meanwhile.
    /// </summary>
    public class NavigationService
    {
        public static NavigationService Instance { get; } = new NavigationService();

        public event EventHandler<bool> NavigatedToNative;
    }
}
