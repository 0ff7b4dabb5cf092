/*
 * Reports device connectivity, registering itself at construction for the platform's
 * connectivity-change broadcast on the application context and unregistering in Dispose. OnReceive
 * only raises NetworkStatusChanged with no data. Listeners then query State, GetIsNetworkAvailable
 * or IsMobileDataConnectionProfile, each of which asks ConnectivityManager for the active network
 * at the moment of the call.
 */
using System;
using Android.App;
using Android.Net;
using Android.Content;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace DalleZo.Core.Implementations.Android.NetworkCommunication
{
	[BroadcastReceiver]
	public class AndroidNetworkConnectivity : global::Android.Content.BroadcastReceiver, INetworkConnectivity
	{
		private readonly Context _applicationContext;
		private bool _isConnected;
		private bool _isMobileDataConnection;

		public AndroidNetworkConnectivity()
		{
			_applicationContext = global::Android.App.Application.Context;
			_applicationContext.RegisterReceiver(this, new IntentFilter(ConnectivityManager.ConnectivityAction));
		}

		public event EventHandler NetworkStatusChanged;

		/// <summary>
		/// Computed afresh on each read and independent of the cached flags that the other members
		/// refresh.
		/// </summary>
		public NetworkState State
		{
			get
			{
				return GetNetworkStatus();
			}
		}

		public bool IsMobileDataConnectionProfile
		{
			get
			{
				UpdateNetworkStatus();
				return _isMobileDataConnection;
			}
		}


		public bool GetIsNetworkAvailable()
		{
			UpdateNetworkStatus();
			return _isConnected;
		}

		public override void OnReceive(Context context, Intent intent)
		{
			NetworkStatusChanged?.Invoke(this, EventArgs.Empty);
		}

		internal void UpdateNetworkStatus()
		{
			// Clearing both flags before the query means a missing active network leaves both
			// false; a network still connecting counts as connected.
			_isConnected = false;
			_isMobileDataConnection = false;
			var connectivityManager = (ConnectivityManager)global::Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
			NetworkInfo netInfo = connectivityManager.ActiveNetworkInfo;
			if (netInfo != null && netInfo.IsConnectedOrConnecting)
			{
				_isConnected = true;
				_isMobileDataConnection = netInfo.Type == ConnectivityType.Mobile;
			}
		}

		protected override void Dispose(bool disposing)
		{
			global::Android.App.Application.Context.UnregisterReceiver(this);
			base.Dispose(disposing);
		}

		private NetworkState GetNetworkStatus()
		{
			NetworkState status;
			var connectivityManager = (ConnectivityManager)global::Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
			NetworkInfo netInfo = connectivityManager.ActiveNetworkInfo;
			// A null active network, or one neither connected nor connecting, yields Disconnected.
			if (netInfo != null && netInfo.IsConnectedOrConnecting)
			{
				// Any connected type other than Wi-Fi, such as Ethernet or Bluetooth, is reported
				// as ConnectedData.
				status = netInfo.Type == ConnectivityType.Wifi
					? NetworkState.ConnectedWifi
					: NetworkState.ConnectedData;
			}
			else
			{
				status = NetworkState.Disconnected;
			}
			return status;
		}
	}
}
