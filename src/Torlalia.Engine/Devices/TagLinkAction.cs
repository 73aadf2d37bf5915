namespace Torlalia.Engine.Devices;

/// <summary>The outcomes of linking a tag to a device.</summary>
public enum TagLinkAction
{
    /// <summary>Links the tag to the existing device.</summary>
    LinkToExisting,

    /// <summary>Creates the referenced device.</summary>
    CreateDevice,

    /// <summary>Renames the referenced device.</summary>
    RenameDevice
}
