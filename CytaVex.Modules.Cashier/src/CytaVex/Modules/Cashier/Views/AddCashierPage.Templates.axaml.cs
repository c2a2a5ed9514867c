/*
 * Builds in code the item templates and items panel for the add-cashier page's lists, plus a
 * handler that copies a client chosen in a list box into the view model. The static templates show
 * localized text, a label, a percentage and a two-line reason. The searched-client template is
 * built per instance because its button binds to this page's view model command and subscribes a
 * click handler of this page. Spacing, margins and brushes come from named resources bound as
 * observables, so they follow later resource changes.
 */
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Cashier.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Cashier.Views;

public partial class AddCashierPage : ReactiveUserControl<AddCashierViewModel>
{
    private static IDataTemplate LocalizedTextTemplate { get; } = new FuncDataTemplate<object>((_, _) => CreateLocalizedTextBlock());

    private static IDataTemplate LabelTemplate { get; } = new FuncDataTemplate<object>((_, _) =>
        new TextBlock { [!TextBlock.TextProperty] = new Binding("Label") });

    /// <summary>
    /// A binding with no path binds the item itself, so a value of 12.5 renders as "12.5 %".
    /// </summary>
    private static IDataTemplate PercentTemplate { get; } = new FuncDataTemplate<object>((_, _) =>
        new TextBlock { [!TextBlock.TextProperty] = new Binding { StringFormat = "{0} %" } });

    private static IDataTemplate ReasonTemplate { get; } = new FuncDataTemplate<object>((_, _) =>
    {
        var panel = new StackPanel
        {
            Spacing = 0,
            Children =
            {
                new TextBlock
                {
                    Classes = { "Meta" },
                    TextWrapping = TextWrapping.Wrap,
                    [!TextBlock.TextProperty] = new Binding("Text")
                },
                new TextBlock
                {
                    Classes = { "Micro" },
                    [!TextBlock.TextProperty] = new Binding("ReasonText")
                }
            }
        };
        // The margin resolves from the "GapTightBottom" resource once the panel sits in a tree
        // where that key can be found.
        panel.Bind(Layoutable.MarginProperty, panel.GetResourceObservable("GapTightBottom"));
        return panel;
    });

    private static ITemplate<Panel?> StackItemsPanel { get; } = new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 0 });

    /// <summary>
    /// This expression-bodied property builds a new template on every read and captures this, so
    /// the command binding and the Click handler refer to this page instance.
    /// </summary>
    private IDataTemplate SearchedClientTemplate => new FuncDataTemplate<object>((_, _) =>
    {
        var names = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                new TextBlock
                {
                    Classes = { "Body" },
                    HorizontalAlignment = HorizontalAlignment.Left,
                    [!TextBlock.TextProperty] = new Binding("FirstName")
                },
                new TextBlock
                {
                    Classes = { "Body" },
                    HorizontalAlignment = HorizontalAlignment.Left,
                    [!TextBlock.TextProperty] = new Binding("LastName")
                }
            }
        };
        names.Bind(StackPanel.SpacingProperty, names.GetResourceObservable("GapDefault"));
        names.Bind(Layoutable.MarginProperty, names.GetResourceObservable("GapGroupLeft"));

        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 42,
            Background = Brushes.Transparent,
            Classes = { "NoPadding", "HasLightHoverAndPressedBackground" },
            [!Button.CommandProperty] = new Binding("DataContext.SearchedClientClickCommand") { Source = this },
            [!Button.CommandParameterProperty] = new Binding(),
            Content = names
        };
        // The Click handler runs in addition to the bound command.
        button.Click += OnSearchedClientSelectClick;

        var separator = new Border
        {
            Height = 1,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        separator.Bind(Border.BackgroundProperty, separator.GetResourceObservable("DefaultSepartorBrush"));
        separator.Bind(Layoutable.MarginProperty, separator.GetResourceObservable("GapTightX"));

        return new StackPanel
        {
            Spacing = 0,
            Children = { button, separator }
        };
    });

    private static TextBlock CreateLocalizedTextBlock()
    {
        var textBlock = new TextBlock();
        // ProvideValue receives a null service provider; a returned binding is attached so the
        // text stays live, otherwise Text is set only if the value is a string and stays null if
        // it isn't.
        var value = new LanguageLocalizeExtension(new Binding()).ProvideValue(null!);
        if (value is IBinding binding)
        {
            textBlock.Bind(TextBlock.TextProperty, binding);
        }
        else
        {
            textBlock.Text = value as string;
        }
        return textBlock;
    }

    private void OnClientSelected(object? sender, SelectionChangedEventArgs e)
    {
        // The handler acts only when a view model exists and the selected item is a GetClientDto;
        // clearing the selection leaves SelectedClient unchanged.
        if (ViewModel is not null && sender is Avalonia.Controls.ListBox { SelectedItem: CytaVex.Clients.Dtos.GetClientDto client })
        {
            ViewModel.SelectedClient = client;
        }
    }
}
