using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// <para>A plug instance's binding names a pin beyond the plug's pin count. A plug instance's
/// <c>SymbolInstance.Plug</c> is plain data, so a plug whose pin count was lowered after binding, or a
/// project edited by hand, can leave a binding naming a socket the connector no longer has.</para>
/// <para>A <c>"-X3:21"</c> designation on the sheet is the warning.</para>
/// </summary>
public sealed class PlugPinOutOfRangeRule : IValidationRule
{
    /// <inheritdoc />
    public string Id => "plug-pin-out-of-range";

    /// <inheritdoc />
    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var findings = new List<ValidationFinding>();

        foreach (var page in project.Pages)
        {
            foreach (var element in page.Elements)
            {
                if (element is not SymbolInstance instance
                    || instance.Plug is not PlugBinding binding)
                {
                    continue;
                }

                // No plug with this id leaves plug null; the null check below then skips it.
                var plug = project.FindPlug(binding.PlugId);

                // A dangling plug reference is DanglingPlugBindingRule's to report; silence here too so a
                // broken id never produces two findings for the same cause.
                if (plug is null || binding.Pin <= plug.PinCount)
                {
                    continue;
                }

                // Only a binding past the last pin gets here; a pin of zero or below passes the
                // check above and is not reported by this rule.
                findings.Add(new ValidationFinding(
                    Id,
                    ValidationSeverity.Warning,
                    $"{plug.DesignationOf(binding.Pin)} on page {page.Number} names a pin beyond "
                        + $"{plug.Tag}'s {plug.PinCount} pins; rebind it or raise the pin count.",
                    page.Id,
                    instance.Id));
            }
        }

        return findings;
    }
}
