using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Styling;
using CytaVex.Modules.Cashier.Converters;

namespace CytaVex.Modules.Cashier.Views;

/// <summary>
/// The cell and row templates <c>BuildLayout</c> asks for: the type and nature chips come from the
/// page's markup (CashierPage.Templates.axaml), the row actions from <c>BuildRowActions</c>.
/// </summary>
public partial class CashierPage
{
    private static RemovalNoteConverter CreateRemovalNoteConverter() => new();

    private IDataTemplate CreateTypeCellTemplate() => (IDataTemplate)Resources["TransactionTypeTemplate"]!;

    private IDataTemplate CreateNatureCellTemplate() => (IDataTemplate)Resources["CashierTypeTemplate"]!;

    /// <summary>The party kind (client, supplier, ...) under its localized name.</summary>
    private IDataTemplate CreateEntityCellTemplate() => new FuncDataTemplate<object>((_, _) =>
    {
        var text = new TextBlock { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
        text.Bind(TextBlock.TextProperty, new Binding("EntityType") { Converter = FindConverter("Localize") });
        return text;
    });

    private IDataTemplate CreateActionsCellTemplate() => new FuncDataTemplate<object>((_, services) => BuildRowActions(new System.ComponentModel.Design.ServiceContainer()));

    /// <summary>Rows keep the theme's own row template (the application's: the page is not in the tree yet), with a line through a removed movement.</summary>
    private object? CreateRowTemplate() =>
        Avalonia.Application.Current!.TryFindResource(typeof(DataGridRow), out var theme) && theme is ControlTheme controlTheme
            && controlTheme.Setters.OfType<Setter>().FirstOrDefault(s => s.Property == TemplatedControl.TemplateProperty)?.Value is IControlTemplate rowTemplate
            ? new RemovedRowTemplate(rowTemplate, CreateStruckRow)
            : null;

    /// <summary>The row under its line: presses go through the line to the cells and the ⋮, the row tells of the removal.</summary>
    private Control CreateStruckRow(Control row)
    {
        var line = new Border { Height = 1, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, Opacity = 0.5, IsHitTestVisible = false };
        line.Bind(IsVisibleProperty, new Binding("IsRemoved"));
        line.Bind(Border.BackgroundProperty, new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("RedBrush2"));
        line.Bind(MarginProperty, new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("GapDefaultX"));
        var struck = new Grid { Children = { row, line } };
        struck.Bind(ToolTip.TipProperty, new Binding { Converter = (RemovalNoteConverter)Resources["RemovalNoteConverter"]! });
        return struck;
    }

    /// <summary>The theme's row with the line drawn over it; the row finds its parts in the theme template's names.</summary>
    private sealed class RemovedRowTemplate(IControlTemplate row, Func<Control, Control> struckRow) : IControlTemplate
    {
        public TemplateResult<Control>? Build(TemplatedControl param) =>
            row.Build(param) is { } built ? new(struckRow(built.Result), built.NameScope) : null;
    }
}
