/*
 * Registers the view model's upload, delete and send-message dialog handlers each time this view
 * activates.
 */
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using cytaVex.apps.Module.Clients.ViewModels;
using System.Reactive.Disposables;
using cytaVex.apps.MVVM.Controls.ViewModels;
using Avalonia.Markup.Xaml.Styling;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Layout;
using ReactiveUI;

namespace cytaVex.apps.Module.Clients.Views;

public partial class ClientOverviewPage : ReactiveUserControl<ClientOverviewViewModel>
{
    public ClientOverviewPage()
    {
        InitializeComponent();
        

        // Passing each registration to d disposes it on deactivation, so reactivation never stacks
        // handlers; ViewModel must be set by then.
        this.WhenActivated(d =>
        {
            d(ViewModel!.ShowDialog.RegisterHandler(ViewModel!.DoShowUploadDocDialogAsync));
        });

        this.WhenActivated(d =>
        {
            d(ViewModel!.ShowDialogDelete.RegisterHandler(ViewModel!.DoShowDeleteDialogAsync));
        });

        this.WhenActivated(d =>
        {
            // Unlike the two above, this handler is static.
            d(ViewModel!.ShowSendMessageDialog.RegisterHandler(ClientOverviewViewModel.DoShowSendMessageDialogAsync));
        });
    }
}
