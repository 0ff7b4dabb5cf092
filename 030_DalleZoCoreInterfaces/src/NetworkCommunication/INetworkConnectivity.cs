/*
 * Network status contract with an availability query, a mobile-data flag and a change event; it is
 * disposable.
 */
using System;

namespace DalleZo.Core.Interfaces.NetworkCommunication
{
    public interface INetworkConnectivity : IDisposable
    {
        event EventHandler NetworkStatusChanged;
        bool IsMobileDataConnectionProfile { get; }
        bool GetIsNetworkAvailable();
    }
}
