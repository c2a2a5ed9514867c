/*
 * Builds a left-aligned, link-styled button for a row item: it shows only when the item's CanOpen
 * is true, runs the page view model's OpenLineCommand with the item as parameter, and is labelled
 * with a localized "Open".
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

public partial class CashFlowForecastPage : ReactiveUserControl<CashFlowForecastViewModel>
{
    private static Button BuildOpenLineButton(IServiceProvider serviceProvider)
    {
        var button = new Button();
        button.BeginInit();

        button.Classes.Add("EntityLink");
        button.HorizontalAlignment = HorizontalAlignment.Left;

        button.Bind(Visual.IsVisibleProperty, new Binding("CanOpen"));

        // The row item is the button's DataContext, so the command is looked up on the enclosing
        // UserControl's DataContext.
        button.Bind(Button.CommandProperty, new Binding("DataContext.OpenLineCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });

        // An empty Binding passes the whole row item.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var openText = new LanguageLocalizeExtension("Open").ProvideValue(serviceProvider);
        // The localizer may return a binding or a plain value.
        if (openText is IBinding openTextBinding)
        {
            button.Bind(ContentControl.ContentProperty, openTextBinding);
        }
        else
        {
            button.Content = openText;
        }

        button.EndInit();
        return button;
    }
}
