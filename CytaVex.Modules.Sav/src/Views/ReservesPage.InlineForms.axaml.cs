/*
 * Builds in code the two inline forms of the reserves page: one for resolving a reserve and one
 * for rejecting it. Both sit in one Panel, and the inherited DataContext's IsClosing or
 * IsRejecting flag decides which one shows. Both forms share a note TextBox bound to NoteInput.
 * Their buttons take commands from the enclosing UserControl's DataContext and pass their own
 * DataContext as the parameter. Labels come from localization keys through SetLocalized, and sizes
 * and brushes come from resources found from the page.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Sav.ViewModels;

namespace CytaVex.Modules.Sav.Views;

/// <summary>
/// Le tableau des réserves.
/// </summary>
public partial class ReservesPage : ReactiveUserControl<ReservesViewModel>
{
    private Control BuildInlineForms(IServiceProvider serviceProvider)
    {
        // A Panel overlays its children instead of stacking them, so the two forms share one space
        // and only their visibility bindings keep them apart.
        var root = new Panel { Margin = Resource<Thickness>("GapGroupXTightY") };
        root.Children.Add(BuildResolveForm(serviceProvider));
        root.Children.Add(BuildRejectForm(serviceProvider));
        return root;
    }

    private StackPanel BuildResolveForm(IServiceProvider serviceProvider)
    {
        var form = new StackPanel { Spacing = Resource<double>("GapTight") };
        form.Classes.Add("InlineForm");
        // With no explicit source, this binding resolves against the DataContext the form
        // inherits.
        form.Bind(Visual.IsVisibleProperty, new Binding("IsClosing"));
        form.Children.Add(NoteBox("ReserveNoteHint", serviceProvider));

        var photoRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = Resource<double>("GapDefault") };
        form.Children.Add(photoRow);

        var attachButton = CommandButton("AttachPhotoCommand", "ReservePhotoAttach", serviceProvider);
        attachButton.Padding = Resource<Thickness>("PaddingChip");
        attachButton.CornerRadius = Resource<CornerRadius>("CornerRadiusControl");
        // Binding to the resource observable lets the background follow later changes to the
        // resource instead of reading it once.
        attachButton.Bind(TemplatedControl.BackgroundProperty, attachButton.GetResourceObservable("WhiteSmokeBrush"));
        photoRow.Children.Add(attachButton);

        var photoName = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        photoName.Classes.Add("Meta");
        photoName.Bind(Visual.IsVisibleProperty, new Binding("HasPhoto"));
        photoName.Bind(TextBlock.ForegroundProperty, photoName.GetResourceObservable("GreenBrush"));
        photoName.Bind(TextBlock.TextProperty, new Binding("PhotoName"));
        photoRow.Children.Add(photoName);

        var photoRequired = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        photoRequired.Classes.Add("Meta");
        photoRequired.Bind(TextBlock.ForegroundProperty, photoRequired.GetResourceObservable("RedBrush"));
        SetLocalized(photoRequired, TextBlock.TextProperty, "ReservePhotoRequired", serviceProvider);
        // The warning shows only when both values are true. With NeedsPhoto true and no photo yet,
        // it is visible. Once HasPhoto becomes true, the negated binding gives false and the
        // warning hides.
        photoRequired.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = BoolConverters.And,
            Bindings =
            {
                new Binding("NeedsPhoto"),
                new Binding("!HasPhoto"),
            },
        });
        photoRow.Children.Add(photoRequired);

        var resolveRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = Resource<double>("GapDefault") };
        form.Children.Add(resolveRow);

        var datePicker = new MinimalDatePicker();
        // TwoWay writes the chosen date back to ResolvedInput, where the confirm command can read
        // it.
        datePicker.Bind(MinimalDatePicker.SelectedDateProperty, new Binding("ResolvedInput", BindingMode.TwoWay));
        resolveRow.Children.Add(datePicker);
        resolveRow.Children.Add(ClassedButton("Primary", "ConfirmResolveCommand", "Confirm", serviceProvider));
        resolveRow.Children.Add(ClassedButton("Secondary", "DismissCommand", "Cancel", serviceProvider));

        return form;
    }

    private StackPanel BuildRejectForm(IServiceProvider serviceProvider)
    {
        var form = new StackPanel { Spacing = Resource<double>("GapTight") };
        form.Classes.Add("InlineForm");
        form.Bind(Visual.IsVisibleProperty, new Binding("IsRejecting"));
        form.Children.Add(NoteBox("ReserveReasonHint", serviceProvider));

        var buttonRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = Resource<double>("GapDefault") };
        form.Children.Add(buttonRow);
        buttonRow.Children.Add(ClassedButton("Primary", "ConfirmRejectCommand", "Confirm", serviceProvider));
        buttonRow.Children.Add(ClassedButton("Secondary", "DismissCommand", "Cancel", serviceProvider));

        return form;
    }

    /// <summary>
    /// Both forms bind their box to the same NoteInput property, so text typed while resolving
    /// stays in place if the reject form is shown with the same DataContext.
    /// </summary>
    private static TextBox NoteBox(string hintKey, IServiceProvider serviceProvider)
    {
        var box = new TextBox { Height = 60d, AcceptsReturn = true };
        SetLocalized(box, TextBox.WatermarkProperty, hintKey, serviceProvider);
        box.Bind(TextBox.TextProperty, new Binding("NoteInput", BindingMode.TwoWay));
        return box;
    }

    private static Button ClassedButton(string cssClass, string commandName, string textKey, IServiceProvider serviceProvider)
    {
        var button = CommandButton(commandName, textKey, serviceProvider);
        button.Classes.Add(cssClass);
        return button;
    }

    private static Button CommandButton(string commandName, string textKey, IServiceProvider serviceProvider)
    {
        var button = new Button();
        // The command is looked up on the nearest UserControl ancestor's DataContext. For example,
        // "ConfirmResolveCommand" becomes DataContext.ConfirmResolveCommand, so commands can live
        // on the page's view model while the button's own DataContext is some other object.
        button.Bind(Button.CommandProperty, new Binding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        });
        // An empty Binding passes the button's own DataContext as the command parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());
        SetLocalized(button, ContentControl.ContentProperty, textKey, serviceProvider);
        return button;
    }

    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider serviceProvider)
    {
        // If the extension yields a binding, the target is bound and follows it. Any other value
        // is set once.
        object value = new LanguageLocalizeExtension(key).ProvideValue(serviceProvider);
        if (value is IBinding binding)
        {
            target.Bind(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }

    /// <summary>
    /// The result is cast straight to T, and T is a value type at every call here, so each key used
    /// must resolve to a resource of that type.
    /// </summary>
    private T Resource<T>(string key) => (T)this.FindResource(key)!;
}
