/*
 * Avalonia code-behind for a user control whose constructor loads its layout from paired XAML.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace cytaVex.Modules.Cashier.Views.Tabs;

public partial class TransactionManagementTab : UserControl
{
    public TransactionManagementTab()
    {
        // Named elements in the markup exist only after this call.
        InitializeComponent();
    }
}
