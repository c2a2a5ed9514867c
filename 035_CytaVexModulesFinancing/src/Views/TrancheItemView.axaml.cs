using Avalonia.Controls;

namespace CytaVex.Modules.Financing.Views;

/// <summary>
/// One tranche of the disbursement plan, with its disburse / cancel actions and the inline
/// disbursement form; its markup is <c>CreditFileDetailView.axaml</c>.
/// </summary>
public partial class TrancheItemView : UserControl
{
    public TrancheItemView()
    {
        InitializeComponent();
    }
}
