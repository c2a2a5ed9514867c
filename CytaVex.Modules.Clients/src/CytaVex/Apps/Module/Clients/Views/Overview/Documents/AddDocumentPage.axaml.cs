/*
 * Window bound to an AddDocumentViewModel that also serves as a ReactiveUI screen with its own
 * navigation router.
 */
using System;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using cytaVex.apps.Module.Clients.ViewModels.Overview.Tabs;
using ReactiveUI;

namespace cytaVex.apps.Module.Clients.Views.Overview.Documents;

public partial class AddDocumentPage : ReactiveWindow<AddDocumentViewModel>, IScreen
{
    private AddDocumentViewModel vm;
    public AddDocumentPage()
    {
        InitializeComponent();
        this.WhenActivated(disposables => { });
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Re-cached on every data context change; the `as` cast leaves vm null whenever the new
        // context is not an AddDocumentViewModel.
        vm = DataContext as AddDocumentViewModel;
    }

    public RoutingState Router { get; } = new RoutingState();
}
