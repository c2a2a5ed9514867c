using Avalonia.ReactiveUI;
using CytaVex.Modules.Documents.ViewModels;

namespace CytaVex.Modules.Documents.Views;

/// <summary>A warranty's record, opened from the registry's row: its status, dates and acts.</summary>
public partial class WarrantyOverviewView : ReactiveUserControl<WarrantyOverviewViewModel>
{
    public WarrantyOverviewView()
    {
        InitializeComponent();
    }
}
