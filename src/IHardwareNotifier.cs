/*
 * Events that a hardware source raises when a device is added, removed or changed, and when its
 * first refresh completes.
 */
using NationalInstruments.Internal.Uixml;
using System;

namespace NationalInstruments.Devmon
{
    public interface IHardwareNotifier
    {
        event EventHandler<DeviceEventArgs> DeviceAdded;

        event EventHandler<DeviceEventArgs> DeviceRemoved;

        event EventHandler<DeviceEventArgs> DeviceChanged;

        event EventHandler FirstRefreshCompleted;
    }
}
