/*
 * Keeps a process-wide cached flag for whether the machine is online and raises IsConnectedChanged
 * when the flag flips. The static constructor seeds the flag from the wininet connected-state
 * query and subscribes to network availability changes. Each change is moved onto the WPF
 * dispatcher thread before it writes the flag through the IsConnected setter.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace IXVEVO.PelnoRex.Zalrilix
{
  class ConnectionHelper {
    [DllImport("wininet.dll")]
    private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);
    private delegate void NetworkAvailabilityChangedHandler(object sender, NetworkAvailabilityEventArgs e);
    

    static bool isConnected = false;
    public static event EventHandler IsConnectedChanged;

    static ConnectionHelper() {
      NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
      isConnected = CheckIsConnected();
    }

    public static bool IsConnected {
      // PERF: Take advantage of caching
      get {
        return isConnected;
      }
      // Only care about connected or not connected
      set {
        // Must be invoked on the UI thread so changes can be raised events
        if (isConnected != value) {
          isConnected = value;
          if (IsConnectedChanged != null) {
            // Handlers receive the new boxed bool value as the sender, not a ConnectionHelper
            // instance.
            IsConnectedChanged(isConnected, EventArgs.Empty);
          }
        }
      }
    }


    /// <summary>
    /// Queries wininet directly and discards the description flags; it neither updates the cached
    /// flag nor raises the event.
    /// </summary>
    public static bool CheckIsConnected() {
      int description;
      return InternetGetConnectedState(out description, 0);
    }

    private static void NetworkChange_NetworkAvailabilityChanged(Object sender, NetworkAvailabilityEventArgs e) {
      if (Application.Current.Dispatcher.CheckAccess()) {
        IsConnected = e.IsAvailable;
      } else {
        // Off the UI thread, this queues the same handler on the dispatcher with the same sender
        // and args, so the queued call takes the CheckAccess branch. The private delegate type
        // gives BeginInvoke a target with a matching signature.
        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NetworkAvailabilityChangedHandler(NetworkChange_NetworkAvailabilityChanged), sender, new object[] { e });
      }
    }
  } // class
}
