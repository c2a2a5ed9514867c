using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CytaVex.Modules.Accounting.Views;

/// <summary>
/// Joins the sheet's pieces: the code-built layout (BuildLayout) and its row templates, the
/// invoice line (InvoiceOverviewView.LineRow), the entry card (InvoiceOverviewView.EntryCard) and, from the
/// view's markup files (UserControls without x:Class), the settlement row and the entry line.
/// </summary>
public partial class InvoiceOverviewView
{
    private void InitializeComponent() => BuildLayout(null, this);

    private static Control BuildLineRowTemplate(IServiceProvider services) => BuildInvoiceLineRow();

    private static Control BuildSettlementRowTemplate(IServiceProvider services) => LoadRow("InvoiceOverviewView.SettlementRow.axaml");

    private static Control BuildEntryRowTemplate(IServiceProvider services) => BuildEntryCard();

    private static Control BuildEntryLine() => LoadRow("InvoiceOverviewView.EntryLine.axaml");

    /// <summary>The markup's content, taken out of its UserControl so that <c>$parent[UserControl]</c> reaches this view.</summary>
    private static Control LoadRow(string file)
    {
        var holder = (UserControl)AvaloniaXamlLoader.Load(new Uri($"avares://CytaVex.Modules.Accounting/src/Views/{file}"));
        var content = (Control)holder.Content!;
        holder.Content = null;
        return content;
    }
}
