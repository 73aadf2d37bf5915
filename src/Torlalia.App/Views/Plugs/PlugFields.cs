using System.Globalization;
using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;

namespace Torlalia.App.Views.Plugs;

/// <summary>
/// The engineer's understanding of a plug record — the words the properties panel and the
/// palette use for its three fields and the checks it runs before accepting a value.
/// </summary>
/// <remarks>
/// <para>
/// Lives in the app rather than in Core: the words are presentation, and the checks answer
/// "will this make the document wrong", which is the panel's question. Core enforces what can
/// only be wrong by being there (a pin outside the part's range), so these can only ever be a
/// second line of defence.
/// </para>
///
/// <para>
/// Pure — no WPF — so the whole of it is testable without a window.
/// </para>
/// </remarks>
public static class PlugFields
{
    /// <summary>A new plug's pin count.</summary>
    public const int DefaultPinCount = 16;

    /// <summary>The message shown when a pin count entry is rejected.</summary>
    public const string PinCountRejected = "Pin count must be a whole number of 1 or more.";

    /// <summary>The word the panel uses for <paramref name="gender"/>.</summary>
    public static string LabelOf(PlugGender gender) => gender switch
    {
        PlugGender.Male => "Male (pins)",
        PlugGender.Female => "Female (sockets)",
        _ => "Plug and socket (pair)",
    };

    /// <summary>The word printed in a view label — <c>X2 (male, 16-pin)</c> — or null for a pair.</summary>
    /// <remarks>
    /// A pair is deliberately left out: printing "(pair, 16-pin)" on a panel's terminal diagram
    /// would be said on every label in the document, where the word's information is that there
    /// is only one thing to buy.
    /// </remarks>
    public static string? Word(PlugGender gender) => gender switch
    {
        PlugGender.Male => "male",
        PlugGender.Female => "female",
        _ => null,
    };

    /// <summary>
    /// Reads a pin count the way the panel's entry is read — a whole number of one or more, or
    /// nothing.
    /// </summary>
    /// <remarks>
    /// No floating point and no thousands separators: this is a count of pins, and a field with
    /// currency-style parsing would accept <c>1,6</c> as a pin count.
    /// </remarks>
    public static bool TryParsePinCount(string? text, out int pinCount)
    {
        // A null text throws here instead of returning false, even though the parameter is
        // declared nullable.
        ArgumentNullException.ThrowIfNull(text);

        // NumberStyles.None accepts only digits, so a sign, a separator, or inner spaces all fail.
        // Trimming first allows surrounding whitespace, so " 16 " reads as 16 and "0" is rejected
        // by the lower bound.
        if (int.TryParse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out pinCount)
            && pinCount >= 1)
        {
            return true;
        }

        // The out value is reset to zero on failure, so a parsed value of 0 or less is never
        // passed back.
        pinCount = default;
        return false;
    }

    /// <summary>
    /// An <c>XC1</c>-style tag no plug in the project has taken — the default the palette asks
    /// the engineer to confirm before placing.
    /// </summary>
    public static string SuggestPlugTag(Project project, string stem = "XC")
    {
        ArgumentNullException.ThrowIfNull(project);

        // Numbering starts at 1 and returns the lowest free number, so with XC1 and XC3 taken the
        // suggestion is XC2. The loop always ends, because the project holds only finitely many
        // plugs.
        int number = 1;
        while (true)
        {
            string candidate = stem + number.ToString(CultureInfo.InvariantCulture);
            if (!project.Plugs.Any(p =>
                    string.Equals(p.Tag, candidate, StringComparison.OrdinalIgnoreCase)))
            {
                return candidate;
            }

            number++;
        }
    }

    /// <summary>
    /// The pin numbers <paramref name="plug"/> already has a symbol bound to, across every page.
    /// </summary>
    public static IReadOnlySet<int> BoundPins(
        Project project, PlugId plug, ElementId? except = null)
    {
        ArgumentNullException.ThrowIfNull(project);

        HashSet<int> pins = [];
        foreach (Page page in project.Pages)
        {
            foreach (ElementBase element in page.Elements)
            {
                // Only symbols bound to this plug count, and the element given as except is
                // skipped, so a symbol being re-edited does not block its own pin.
                if (element is SymbolInstance { Plug: { } binding } fit
                    && binding.PlugId == plug
                    && (except is null || fit.Id != except.Value))
                {
                    // The set holds each pin once, so two symbols on the same pin count as one
                    // bound pin.
                    pins.Add(binding.Pin);
                }
            }
        }

        return pins;
    }

    /// <summary>
    /// The lowest pin number with no symbol bound to it, or <see langword="null"/> when all are
    /// taken — the pin the properties panel suggests for a new binding.
    /// </summary>
    public static int? NextFreePin(Project project, Core.Devices.Plug plug)
    {
        ArgumentNullException.ThrowIfNull(plug);

        IReadOnlySet<int> bound = BoundPins(project, plug.Id);
        // Pins are numbered from 1 to PinCount inclusive. A pin count of zero or less yields null,
        // as if every pin were taken.
        for (int pin = 1; pin <= plug.PinCount; pin++)
        {
            if (!bound.Contains(pin))
            {
                return pin;
            }
        }

        return null;
    }

    /// <summary>
    /// <c>XC1 — 16 pins, male, 3 bound</c> — the plugs listbox's line, so an empty part and a
    /// fully-wired one are distinguishable at a glance.
    /// </summary>
    public static string Summary(Project project, Core.Devices.Plug plug)
    {
        ArgumentNullException.ThrowIfNull(plug);

        List<string> parts = [Pins(plug.PinCount)];
        if (Word(plug.Gender) is { } word)
        {
            parts.Add(word);
        }

        // The bound count covers distinct pins, not symbols. It is left out when zero, so an
        // unwired plug reads "XC1 — 16 pins, male".
        int bound = BoundPins(project, plug.Id).Count;
        if (bound > 0)
        {
            parts.Add($"{bound} bound");
        }

        return plug.Tag + " — " + string.Join(", ", parts);
    }

    /// <summary>"16 pins" and "1 pin" — the pin count as the engineer reads it.</summary>
    public static string Pins(int count) => count == 1 ? "1 pin" : count + " pins";

    /// <summary>The genders in the palette's order — the default (a pair) first.</summary>
    public static IReadOnlyList<PlugGender> Genders { get; } =
    [
        PlugGender.Unspecified,
        PlugGender.Male,
        PlugGender.Female,
    ];
}
