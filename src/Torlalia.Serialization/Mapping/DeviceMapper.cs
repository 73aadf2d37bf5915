/*
 * Converts the device model (devices, terminal strips and plugs, with their function slots and
 * terminals) to and from serialization DTOs. The list-level ToDto builds a whole devices file by
 * passing each list through the per-type ToDto overloads, which the compiler picks by element
 * type. Loading goes through ModelFactory create methods, and each id is wrapped back into its
 * typed id. Empty strings, a false JumperToNextLevel and PlugGender.Unspecified are saved as null,
 * and the FromDto methods turn null back into those values, so a round trip returns the same
 * values.
 */
using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Serialization.Dtos;
using Torlalia.Serialization.Model;

namespace Torlalia.Serialization.Mapping;

internal static class DeviceMapper
{
    /// <summary>
    /// Each list is converted in order and copied into an array, so the file keeps the caller's
    /// order of devices, strips and plugs.
    /// </summary>
    internal static DevicesFileDto ToDto(
        IReadOnlyList<Device> devices,
        IReadOnlyList<TerminalStrip> strips,
        IReadOnlyList<Plug> plugs) =>
        new(
            devices.Select(ToDto).ToArray(),
            strips.Select(ToDto).ToArray(),
            plugs.Select(ToDto).ToArray());

    /// <summary>
    /// Attributes go through DeterministicMap.Sorted instead of being copied as they are, and
    /// function slots are converted in their existing order.
    /// </summary>
    internal static DeviceDto ToDto(Device device) =>
        new(
            device.Id.Value,
            device.Tag,
            device.ClassKey,
            device.Description,
            device.Function,
            device.Location,
            DeterministicMap.Sorted(device.Attributes),
            device.FunctionSlots.Select(ToDto).ToArray());

    internal static Device FromDto(DeviceDto dto) =>
        ModelFactory.CreateDevice(
            new DeviceId(dto.Id),
            dto.Tag,
            dto.ClassKey,
            dto.Description,
            dto.Function,
            dto.Location,
            dto.Attributes,
            dto.FunctionSlots.Select(FromDto));

    internal static TerminalStripDto ToDto(TerminalStrip strip) =>
        new(
            strip.Id.Value,
            strip.Tag,
            strip.Location,
            strip.Terminals.Select(ToDto).ToArray());

    internal static TerminalStrip FromDto(TerminalStripDto dto) =>
        ModelFactory.CreateTerminalStrip(
            new StripId(dto.Id),
            dto.Tag,
            dto.Location,
            dto.Terminals.Select(FromDto));

    private static FunctionSlotDto ToDto(FunctionSlot slot) =>
        new(slot.Id, slot.Label, slot.Kind, slot.Max, Optional(slot.Description), Optional(slot.PlcKind));

    private static FunctionSlot FromDto(FunctionSlotDto dto) =>
        new(dto.Id, dto.Label, dto.Kind, dto.Max, dto.Description ?? "", dto.PlcKind ?? "");

    /// <summary>
    /// Empty becomes null so the field can be left out; FromDto reverses this with ?? "", e.g. a
    /// Description of "" saves as null and loads back as "".
    /// </summary>
    private static string? Optional(string value) =>
        value.Length == 0 ? null : value;

    /// <summary>
    /// JumperToNextLevel is written only when true: false becomes null, and FromDto reads a missing
    /// value as false.
    /// </summary>
    private static TerminalDto ToDto(Terminal terminal) =>
        new(
            terminal.Id.Value,
            terminal.Number,
            terminal.Kind,
            terminal.CsaMm2,
            terminal.JumperToNext,
            Optional(terminal.BlockId),
            terminal.JumperToNextLevel ? true : null);

    private static Terminal FromDto(TerminalDto dto) =>
        ModelFactory.CreateTerminal(
            new TerminalId(dto.Id),
            dto.Number,
            dto.Kind,
            dto.CsaMm2,
            dto.JumperToNext,
            dto.BlockId ?? "",
            dto.JumperToNextLevel ?? false);

    /// <summary>
    /// PlugGender.Unspecified is left out on save, and FromDto restores it when Gender is absent.
    /// </summary>
    private static PlugDto ToDto(Plug plug) =>
        new(
            plug.Id.Value,
            plug.Tag,
            plug.PinCount,
            plug.Gender == PlugGender.Unspecified ? null : plug.Gender);

    internal static Plug FromDto(PlugDto dto) =>
        ModelFactory.CreatePlug(
            new PlugId(dto.Id),
            dto.Tag,
            dto.PinCount,
            dto.Gender ?? PlugGender.Unspecified);
}
