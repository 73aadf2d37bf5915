/*
 * Three validation severity levels, declared from Error down to Info.
 */
namespace Torlalia.Engine.Validation;

public enum ValidationSeverity
{
    Error,
    Warning,
    Info
}
