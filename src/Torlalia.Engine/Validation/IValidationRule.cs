/*
 * Contract for a whole-project check, named by an identifier, returning its findings.
 */
using Torlalia.Core.Documents;

namespace Torlalia.Engine.Validation;

public interface IValidationRule
{
    string Id { get; }
    IEnumerable<ValidationFinding> Check(Project project);
}
