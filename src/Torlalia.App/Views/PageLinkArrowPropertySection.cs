using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;

namespace Torlalia.App.Views;

/// <summary>
/// Inspector for a <see cref="PageLinkArrow"/>: the pairing id and which way the
/// signal leaves the sheet. Committed together via <see cref="UpdatePageLinkArrowCommand"/>
/// — the id and the direction are one record, and editing one half can never blank the
/// other. The partner — "Pairs with the connector on page 4" — is listed read-only.
/// </summary>
public sealed class PageLinkArrowPropertySection : IPropertySection
{
    /// <summary>
    /// Order fixes the combo's item indexes; SelectionChanged maps an index back through this same
    /// array.
    /// </summary>
    private static readonly (LinkDirection Direction, string Label)[] Directions =
    {
        (LinkDirection.Right, "Right"),
        (LinkDirection.Left, "Left"),
        (LinkDirection.Up, "Up"),
        (LinkDirection.Down, "Down")
    };

    public Type ElementType => typeof(PageLinkArrow);

    public UIElement Build(ElementBase element, PropertyEditContext ctx)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        var arrow = (PageLinkArrow)element;
        Project project = ctx.Document.Project;

        var panel = new StackPanel();
        panel.Children.Add(PanelChrome.SectionHeader("Page Connector"));

        panel.Children.Add(PanelChrome.FieldLabel("Link id"));
        panel.Children.Add(ctx.Field("pagelink.id", arrow.LinkGroupId, (value, field) =>
        {
            // An empty id is refused and the old one restored, since an arrow with no id can never
            // pair.
            if (value.Length == 0)
            {
                field.Baseline = arrow.LinkGroupId;
                ctx.SetStatus("A connector needs a link id to pair — kept the old one.");
                return;
            }
            // Passes the arrow's current direction so changing the id never resets the direction.
            ctx.Run("Edit page connector", stack =>
                stack.Execute(new UpdatePageLinkArrowCommand(arrow.Id, value, arrow.Direction)));
        }));

        panel.Children.Add(PanelChrome.FieldLabel("Direction"));
        panel.Children.Add(DirectionCombo(arrow, ctx));

        panel.Children.Add(PanelChrome.Note(PageLinkFields.PartnerNote(project, arrow)));
        return panel;
    }

    private static ComboBox DirectionCombo(PageLinkArrow arrow, PropertyEditContext ctx)
    {
        var combo = new ComboBox { Margin = new Thickness(0, 0, 0, 6), FontSize = PanelChrome.BodyFontSize };
        AutomationProperties.SetName(combo, "Connector direction");
        for (int i = 0; i < Directions.Length; i++)
        {
            combo.Items.Add(Directions[i].Label);
            if (Directions[i].Direction == arrow.Direction)
            {
                // An arrow direction missing from the table leaves the combo with no selection.
                combo.SelectedIndex = i;
            }
        }

        combo.SelectionChanged += (_, _) =>
        {
            int index = combo.SelectedIndex;
            // Skips the event fired when the initial selection is set, and any reselection of the
            // current direction, so no no-op command is recorded.
            if (index < 0 || index >= Directions.Length || Directions[index].Direction == arrow.Direction)
            {
                return;
            }
            LinkDirection chosen = Directions[index].Direction;
            // Sends the current link id alongside the new direction, keeping both halves of the
            // record intact.
            ctx.Run("Edit page connector", stack =>
                stack.Execute(new UpdatePageLinkArrowCommand(arrow.Id, arrow.LinkGroupId, chosen)));
        };
        return combo;
    }
}
