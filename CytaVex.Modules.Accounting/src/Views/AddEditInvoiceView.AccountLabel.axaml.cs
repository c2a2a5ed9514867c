/*
 * Creates a text block for the invoice add/edit view whose text is bound by path to a Label
 * property, not set once.
 */
#pragma warning disable CS1591

namespace CytaVex.Modules.Accounting.Views
{
    public partial class AddEditInvoiceView : global::Avalonia.ReactiveUI.ReactiveUserControl<global::CytaVex.Modules.Accounting.ViewModels.AddEditInvoiceViewModel>
    {
        private static global::Avalonia.Controls.TextBlock BuildLabelTextBlock()
        {
            global::Avalonia.Controls.TextBlock labelText = new global::Avalonia.Controls.TextBlock();
            // No source is given, so the path "Label" is resolved against the DataContext the
            // block has when it sits in the visual tree.
            global::Avalonia.AvaloniaObjectExtensions.Bind(labelText, global::Avalonia.Controls.TextBlock.TextProperty, new global::Avalonia.Data.Binding(@"Label"));
            return labelText;
        }
    }
}
