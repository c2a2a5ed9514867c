using Avalonia.ReactiveUI;
using CytaVex.Modules.Chantier.ViewModels;

namespace CytaVex.Modules.Chantier.Views;

/// <summary>Side panel that links a milestone to payment instalments and orders, and prints fund-call letters.</summary>
public partial class MilestoneInstalmentsView : ReactiveUserControl<MilestoneInstalmentsViewModel>
{
    public MilestoneInstalmentsView()
    {
        InitializeComponent();
    }
}
