using Avalonia.Controls;

namespace CytaVex.Modules.Financing.Views;

/// <summary>
/// One tranche of the disbursement plan, with its disburse / cancel actions and the inline
/// disbursement form; its markup is <c>TrancheItemView.axaml</c>. It is no UserControl, so the
/// markup's <c>$parent[UserControl]</c> reaches the detail view and its commands.
/// </summary>
public partial class TrancheItemView : ContentControl
{
    public TrancheItemView()
    {
        InitializeComponent();
    }
}
