/*
 * Wires the picker's named controls in code. Captions come from the localizer, and Print stays
 * disabled until a row is selected. The window closes with the selected CompanyDocumentRow on
 * Print or double-tap, or with null on Cancel; the value passed to Close is the dialog's result.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Print.Documents;

namespace CytaVex.Apps.MVVM.Controls.Views;

/// <summary>
/// Lists the company documents of a record's kind; closes with the chosen one, or null.
/// </summary>
public partial class CompanyDocumentPickerWindow : Window
{
    public CompanyDocumentPickerWindow()
    {
        AvaloniaXamlLoader.Load(this);
        var localizer = LanguageLocalizer.Instance;
        var list = this.FindControl<ListBox>("Documents")!;
        var print = this.FindControl<Button>("PrintButton")!;
        var cancel = this.FindControl<Button>("CancelButton")!;

        this.FindControl<TextBlock>("TitleText")!.Text = localizer["CompanyDocumentPickTitle"];
        print.Content = localizer["Print"];
        cancel.Content = localizer["Cancel"];

        // Clearing the selection disables Print again.
        list.SelectionChanged += (_, _) => print.IsEnabled = list.SelectedItem is not null;
        // A double-tap closes only when the selected item is a CompanyDocumentRow. Otherwise the
        // window stays open.
        list.DoubleTapped += (_, _) => { if (list.SelectedItem is CompanyDocumentRow row) Close(row); };
        print.IsEnabled = false;
        // A selected item of any other type closes the window with null.
        print.Click += (_, _) => Close(list.SelectedItem as CompanyDocumentRow);
        cancel.Click += (_, _) => Close(null);
    }
}
