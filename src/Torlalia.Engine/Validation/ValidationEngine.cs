using Torlalia.Core.Documents;

namespace Torlalia.Engine.Validation;

/// <summary>
/// Runs validation rules against a project, concatenating their findings in rule order.
/// </summary>
public sealed class ValidationEngine
{
    public ValidationEngine(IEnumerable<IValidationRule> rules)
    {
        // Copying the rules means later changes to the caller's sequence do not reach the engine,
        // and the sequence is enumerated exactly once.
        var list = new List<IValidationRule>();
        list.AddRange(rules);
        Rules = list.AsReadOnly();
    }

    public IReadOnlyList<IValidationRule> Rules { get; }

    /// <summary>Run every rule and return all findings in rule order.</summary>
    public IReadOnlyList<ValidationFinding> Run(Project project)
    {
        var findings = new List<ValidationFinding>();
        // Findings keep rule order, and each rule's own order, because SelectMany is evaluated in
        // sequence into one list.
        findings.AddRange(Rules.SelectMany(rule => rule.Check(project)));
        return findings.AsReadOnly();
    }
}
