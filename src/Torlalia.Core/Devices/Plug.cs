namespace Torlalia.Core.Devices;

/// <summary>A plug-and-socket connection: a multi-pin connector.</summary>
public sealed class Plug
{
    /// <summary>
    /// Gender is not a constructor argument and starts at the enum default.
    /// </summary>
    internal Plug(PlugId id, string tag, int pinCount)
    {
        Id = id;
        Tag = tag;
        PinCount = pinCount;
    }

    /// <summary>The plug's identifier.</summary>
    public PlugId Id { get; }

    /// <summary>The plug tag, like "XC2".</summary>
    public string Tag { get; internal set; }

    /// <summary>The plug gender.</summary>
    public PlugGender Gender { get; internal set; }

    /// <summary>The number of pins on the connector.</summary>
    public int PinCount { get; internal set; }

    /// <summary>The full designation of a pin, for example "XC2-13" for pin 13.</summary>
    public string DesignationOf(int pin) => Tag + "-" + pin.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
