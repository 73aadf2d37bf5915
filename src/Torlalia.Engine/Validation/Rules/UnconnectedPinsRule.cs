/*
 * Reports an Info finding for each pin that the connectivity engine lists as unconnected, page by
 * page. The rule keeps the engine it was constructed with and rejects any other project, because
 * the engine's answers describe only its own Project. Each finding names the pin by its label, or
 * by its id when the label is blank. It names the device by its tag when the pin's instance links
 * to a device the project can find.
 */
using Torlalia.Core;
using Torlalia.Engine.Connectivity;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// A pin that is visibly there and wired to nothing. Information at most — dangling leads are often
/// work in progress.
/// </summary>
public sealed class UnconnectedPinsRule : IValidationRule
{
    private readonly ConnectivityEngine connectivity;

    public UnconnectedPinsRule(ConnectivityEngine connectivity)
    {
        this.connectivity = connectivity;
    }

    /// <inheritdoc />
    public string Id => "unconnected-pins";

    /// <inheritdoc />
    public IEnumerable<ValidationFinding> Check(Core.Documents.Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        // The check is by reference identity, so even an equal-looking copy of the project is
        // rejected.
        if (!ReferenceEquals(project, connectivity.Project))
        {
            throw new ArgumentException(
                "Checked project is not the one this rule's connectivity engine is bound to.", nameof(project));
        }

        var findings = new List<ValidationFinding>();
        foreach (var page in project.Pages)
        {
            foreach (var pin in connectivity.UnconnectedPinsOn(page))
            {
                // Any miss here leaves device null: the element is not a SymbolInstance, DeviceId
                // is unset, or FindDevice returns nothing. The message then reads "an unlinked
                // symbol" and the finding carries no device id.
                var device = (page.FindElement(pin.InstanceId) as Core.Documents.SymbolInstance)
                    is { DeviceId: { } deviceId }
                    ? project.FindDevice(deviceId)
                    : null;
                // A label of " " on pin id "A1" reads as "Pin A1".
                var pinName = string.IsNullOrWhiteSpace(pin.PinLabel) ? pin.PinId : pin.PinLabel;
                var what = device is null ? "an unlinked symbol" : device.Tag;

                findings.Add(new ValidationFinding(
                    Id,
                    ValidationSeverity.Info,
                    $"Pin {pinName} of {what} on page {page.Number} at {pin.At} mm is not connected to anything.",
                    page.Id,
                    pin.InstanceId,
                    device?.Id));
            }
        }

        return findings;
    }
}
