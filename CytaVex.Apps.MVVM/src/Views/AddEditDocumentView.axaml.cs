/*
 * Loads the panel's markup, then sets the captions and watermarks of its named controls from the
 * localizer, once, at construction. The null-forgiving lookups require each named control to exist
 * in the markup; otherwise construction throws.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.MVVM.Controls.Views;

/// <summary>
/// The document upload and edit panel.
/// </summary>
public partial class AddEditDocumentView : UserControl
{
    public AddEditDocumentView()
    {
        AvaloniaXamlLoader.Load(this);
        var localizer = LanguageLocalizer.Instance;
        this.FindControl<Button>("PickButton")!.Content = localizer["DocumentChooseFile"];
        this.FindControl<TextBox>("NameBox")!.Watermark = localizer["DocumentName"];
        this.FindControl<TextBox>("TypeBox")!.Watermark = localizer["Type"];
        this.FindControl<CalendarDatePicker>("ExpiryPicker")!.Watermark = localizer["ExpiryDate"];
        this.FindControl<Button>("CancelButton")!.Content = localizer["Cancel"];
        this.FindControl<Button>("SaveButton")!.Content = localizer["Save"];
    }
}
