using System.Windows.Controls;

namespace NationalInstruments.Devmon.Controls
{
    /// <summary>
    /// The button in the tray window's device list that removes a device's saved action.
    /// </summary>
    public class RemoveActionButton : Button
    {
    }
}
