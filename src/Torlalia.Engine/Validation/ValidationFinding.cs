using Torlalia.Core;

namespace Torlalia.Engine.Validation;

/// <summary>
/// One rule result: what the rule found, how bad it is, and where in the project it points.
/// </summary>
public sealed record ValidationFinding(
    string RuleId,
    ValidationSeverity Severity,
    string Message,
    PageId? PageId = null,
    ElementId? ElementId = null,
    DeviceId? DeviceId = null,
    StripId? StripId = null);
