using System;
using System.Windows;

namespace IXVEVO.PelnoRex.Zalrilix
{
  /// <summary> EventArgs class for an item re-selected event.</summary>
  public class ItemReSelectedEventArgs : RoutedEventArgs
  {
    /// <summary> Stores the re-selected item.</summary>
    private object _reSelectedItem;
    /// <summary> Gets the re-selected item.</summary>
    public object ReSelectedItem
    {
      // Returned exactly as passed in, which may be null.
      get { return _reSelectedItem; }
    }
    /// <summary> 
    /// Constructor that sets the routed event identifier and the re-selected item.
    /// </summary>
    public ItemReSelectedEventArgs(RoutedEvent id, object reSelectedItem)
    {
      // Source is not set here, so RaiseEvent fills in the raising element.
      RoutedEvent = id;
      _reSelectedItem = reSelectedItem;
    }
  }

  /// <summary> Event arguments for the MediaPlate.VolumeMuteChanged event.</summary>
  public class VolumeMuteChangedEventArgs : RoutedEventArgs
  {
    /// <summary> Stores whether the volume is muted.</summary>
    private bool _volumeIsMuted;
    /// <summary> Gets whether the volume is muted.</summary>
    public bool VolumeIsMuted
    {
      get { return _volumeIsMuted; }
    }

    /// <summary> 
    /// Constructor that sets the routed event identifier, the source and the mute state.
    /// </summary>
    public VolumeMuteChangedEventArgs(RoutedEvent id, object source, bool volumeIsMuted)
    {
      RoutedEvent = id;
      // Set explicitly, so handlers see the MediaPlate as the source.
      Source = source;
      _volumeIsMuted = volumeIsMuted;
    }
  }



}
