/*
 * Builds a lot transfer panel in code, with no markup. It holds a title, a list of transfer
 * targets shown by name, a message line and a result line each shown only while its flag is true,
 * and Close and Confirm buttons. Every control binds by path to the LotTransferViewModel in its
 * data context, so renaming a view-model property leaves its binding pointing at nothing. Bound
 * attaches a binding and returns the same control so that calls can nest. Action makes a command
 * button with a localized caption.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Promotions.ViewModels.Project.Others;
using CytaVex.Projects;

namespace CytaVex.Modules.Promotions.Views.Project.Others;

/// <summary>
/// The panel of a lot transfer, built in code in its plainest form: the lots the payments can go
/// to, the message or result, and the confirm and close buttons.
/// </summary>
public class LotTransferView : ReactiveUserControl<LotTransferViewModel>
{
    public LotTransferView()
    {
        var panel = new StackPanel { Spacing = 8, Margin = new Thickness(16), MinWidth = 320 };
        panel.Children.Add(Bound(new TextBlock { Classes = { "Title" } }, TextBlock.TextProperty, "Title"));

        var targets = new ListBox
        {
            ItemTemplate = new FuncDataTemplate<TransferTargetDto>((_, _) => Bound(new TextBlock(), TextBlock.TextProperty, "Name"))
        };
        targets.Bind(ItemsControl.ItemsSourceProperty, new Binding("Targets"));
        // Two-way, so picking a target in the list sets SelectedTarget on the view model, and a
        // change there moves the list's selection.
        targets.Bind(Avalonia.Controls.Primitives.SelectingItemsControl.SelectedItemProperty, new Binding("SelectedTarget", BindingMode.TwoWay));
        panel.Children.Add(targets);

        // Bound is applied twice to the same TextBlock: the inner call binds its text, the outer
        // its visibility.
        panel.Children.Add(Bound(Bound(new TextBlock { Classes = { "Meta" } }, TextBlock.TextProperty, "Message"), IsVisibleProperty, "HasMessage"));
        panel.Children.Add(Bound(Bound(new TextBlock { Classes = { "BodyStrong" } }, TextBlock.TextProperty, "ResultText"), IsVisibleProperty, "HasResult"));

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        actions.Children.Add(Action("Close", "CloseCommand"));
        actions.Children.Add(Action("Confirm", "ConfirmCommand"));
        panel.Children.Add(actions);
        Content = panel;
    }

    private static T Bound<T>(T control, AvaloniaProperty property, string path) where T : Control
    {
        control.Bind(property, new Binding(path));
        return control;
    }

    private static Button Action(string key, string commandPath)
    {
        var button = Bound(new Button(), Button.CommandProperty, commandPath);
        var text = new TextBlock();
        // ProvideValue is called with no service provider. The extension may hand back either a
        // binding that follows the current language or a plain string, and both cases are handled
        // below. Any other result leaves the caption null.
        var value = new LanguageLocalizeExtension(key).ProvideValue(null!);
        if (value is IBinding binding)
            text.Bind(TextBlock.TextProperty, binding);
        else
            text.Text = value as string;
        button.Content = text;
        return button;
    }
}
