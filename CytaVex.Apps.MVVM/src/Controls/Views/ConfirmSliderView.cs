/*
 * Builds a confirmation panel in code, with no markup. The panel is padded, and its background
 * follows the "SurfaceBrush" resource. Inside it, a wrapped message is bound to the data context's
 * Message. Below that sits a right-aligned row of localized "No" and "Yes" buttons, bound to
 * CancelCommand and ConfirmCommand.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using CytaVex.Apps.MVVM.Extensions;

namespace CytaVex.Apps.MVVM.Controls.Views;

/// <summary>
/// The panel of a <see cref="ViewModels.ConfirmSliderViewModel"/>: its question and the
/// "yes" and "no" buttons.
/// </summary>
public class ConfirmSliderView : Border
{
    public ConfirmSliderView()
    {
        Padding = new Avalonia.Thickness(16);
        // A resource observable is bound, not a fixed brush, so the background changes when the
        // resource it resolves to changes.
        this.Bind(BackgroundProperty, this.GetResourceObservable("SurfaceBrush"));

        var message = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, Classes = { "BodyStrong" } };
        message.Bind(TextBlock.TextProperty, new Binding("Message"));

        var yes = new Button { Classes = { "Primary" } };
        yes.Bind(Button.CommandProperty, new Binding("ConfirmCommand"));
        // The extension is evaluated outside XAML with no service provider. Its result becomes the
        // caption binding only if it is an IBinding.
        yes.Bind(ContentControl.ContentProperty, new LanguageLocalizeExtension("Yes").ProvideValue(null!) as IBinding);
        var no = new Button();
        no.Bind(Button.CommandProperty, new Binding("CancelCommand"));
        no.Bind(ContentControl.ContentProperty, new LanguageLocalizeExtension("No").ProvideValue(null!) as IBinding);

        // "No" is added before "Yes", so in the right-aligned row "Yes" sits at the far right.
        Child = new StackPanel
        {
            Spacing = 12,
            Children =
            {
                message,
                new StackPanel
                {
                    Orientation = Orientation.Horizontal, Spacing = 8,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Children = { no, yes }
                }
            }
        };
    }
}
