/*
 * Tracks device connectivity by registering itself, when constructed, as a receiver of the
 * platform's connectivity-change broadcast on the application context. A broadcast only raises
 * NetworkStatusChanged; the connected and mobile flags are refreshed from ConnectivityManager each
 * time a caller reads them. Dispose unregisters the receiver.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace DalleZo.Core.Implementations.Android.NetworkCommunication
{
	[BroadcastReceiver]
	public class AndroidNetworkCommunication : global::Android.Content.BroadcastReceiver, INetworkConnectivity
	{
		private readonly Context _applicationContext;
		private bool _isConnected;
		private bool _isMobileDataConnection;

		public AndroidNetworkCommunication()
		{
			_applicationContext = global::Android.App.Application.Context;
			_applicationContext.RegisterReceiver(this, new IntentFilter(ConnectivityManager.ConnectivityAction));
		}

		public event EventHandler NetworkStatusChanged;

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
			// Both flags are reset first, so no active network leaves both false; a network still
			// connecting counts as connected, and only the Mobile type sets the mobile flag.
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
	}
}
