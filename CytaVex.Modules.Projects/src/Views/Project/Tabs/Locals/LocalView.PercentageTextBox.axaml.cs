/*
 * Creates a styled text box that edits a Percentage value two-way and becomes read-only whenever
 * IsEditing is false.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Behaviors;
using cytaVex.Modules.Projects.ViewModels.Project.Tabs.Locals;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Locals;

public partial class LocalView : ReactiveUserControl<LocalViewModel>
{
    private static TextBox BuildPercentageTextBox()
    {
        var textBox = new TextBox
        {
            Margin = new Thickness(3, 0, 3, 0)
        };
        textBox.Classes.Add("PercentageTextBox");
        // The path resolves against the inherited DataContext, so the box binds to whatever
        // context it ends up under.
        textBox.Bind(TextBox.TextProperty, new Binding("Percentage") { Mode = BindingMode.TwoWay });
        TextInputFilterBehavior.SetNumericType(textBox, NumericType.Decimal);
        textBox.FontSize = 12;
        textBox.FontWeight = FontWeight.Medium;
        textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
        // In Avalonia bindings, the ! prefix negates the bound value.
        textBox.Bind(TextBox.IsReadOnlyProperty, new Binding("!IsEditing"));
        return textBox;
    }
}
