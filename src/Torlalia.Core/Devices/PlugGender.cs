namespace Torlalia.Core.Devices;

/// <summary>Whether a plug-in module connector is male (pins out) or female (pins in).</summary>
public enum PlugGender
{
    /// <summary>
    /// First member, so it is the default value of an uninitialised field.
    /// </summary>
    Unspecified,
    Male,
    Female,
}
