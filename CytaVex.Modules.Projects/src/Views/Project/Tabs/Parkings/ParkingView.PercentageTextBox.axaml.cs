/*
 * Builds a margin-padded text box for a percentage, bound two-way to Percentage on its DataContext
 * and read-only whenever IsEditing is false.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using cytaVex.apps.MVVM.Behaviors;
using cytaVex.Modules.Projects.ViewModels;

namespace cytaVex.Modules.Projects.Views.Project.Tabs.Parkings;

public partial class ParkingView : ReactiveUserControl<ViewModels.Project.Tabs.Parkings.ParkingViewModel>
{
    private static TextBox BuildPercentageTextBox()
    {
        var textBox = new TextBox
        {
            Margin = new Thickness(3, 0, 3, 0)
        };
        textBox.Classes.Add("PercentageTextBox");
        // The path resolves against the inherited DataContext, so the box must sit under a context
        // exposing Percentage.
        textBox.Bind(TextBox.TextProperty, new Binding("Percentage") { Mode = BindingMode.TwoWay });
        TextInputFilterBehavior.SetNumericType(textBox, NumericType.Decimal);
        textBox.FontSize = 12;
        textBox.FontWeight = FontWeight.Medium;
        textBox.HorizontalAlignment = HorizontalAlignment.Stretch;
        // The ! prefix negates the value: IsEditing true gives IsReadOnly false.
        textBox.Bind(TextBox.IsReadOnlyProperty, new Binding("!IsEditing"));
        return textBox;
    }
}
