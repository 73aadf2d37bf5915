using Torlalia.Core;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>The answers a paste can take about the devices it carries.</summary>
public enum PasteDeviceMode
{
    /// <summary>The pasted copies keep the devices they were copied with.</summary>
    SameDevices,

    /// <summary>The pasted copies get new devices of their own.</summary>
    NewDevices,
}

/// <summary>
/// Asks the user how a paste treats its devices — View layer, returning a <c>PasteDeviceMode?</c>
/// (<c>null</c> = Cancel).
/// </summary>
public interface IPasteDeviceChooser
{
    /// <summary>
    /// A null answer means Cancel, which the caller must keep apart from either real mode.
    /// </summary>
    PasteDeviceMode? Ask(PasteDeviceQuestion question);
}
