/*
 * A page that carries a parameter dictionary and can be disposed.
 * RemuiBasePageExtensions.ToPlatform casts pages to this type.
 */
using REMUI.Common.Pages;
using System;
using System.Collections.Generic;

namespace REMUI.Android.Lib.Navigation;

public interface IWebViewActivityProvider : IRemuiBasePage, IDisposable
{
    Dictionary<string, object> Parameters { get; }
}
