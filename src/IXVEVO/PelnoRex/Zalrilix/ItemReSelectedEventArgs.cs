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

  /// <summary> Event arguments for the MediaPlate.ProgressChanged event.</summary>
  public class ProgressChangedEventArgs : RoutedEventArgs
  {
    /// <summary> Stores the new progress, from 0 to 1.</summary>
    private double _progress;
    /// <summary> Gets the new progress, from 0 to 1.</summary>
    public double Progress
    {
      get { return _progress; }
    }

    /// <summary> 
    /// Constructor that sets the routed event identifier, the source and the progress.
    /// </summary>
    public ProgressChangedEventArgs(RoutedEvent id, object source, double progress)
    {
      RoutedEvent = id;
      Source = source;
      _progress = progress;
    }
  }

  /// <summary> Event arguments for the MediaPlate.VolumeChanged event.</summary>
  public class VolumeChangedEventArgs : RoutedEventArgs
  {
    /// <summary> Stores the new volume, from 0 to 100.</summary>
    private double _volume;
    /// <summary> Gets the new volume, from 0 to 100.</summary>
    public double Volume
    {
      get { return _volume; }
    }

    /// <summary> 
    /// Constructor that sets the routed event identifier, the source and the volume.
    /// </summary>
    public VolumeChangedEventArgs(RoutedEvent id, object source, double volume)
    {
      RoutedEvent = id;
      Source = source;
      _volume = volume;
    }
  }



}
