/*
 * Avalonia code-behind for a reactive user control typed to SendEmailViewModel; it only loads its
 * markup.
 */
using Avalonia.ReactiveUI;
using CytaVex.Apps.Module.Clients.ViewModels;

namespace CytaVex.Apps.Module.Clients.Views.Email
{
    public partial class SendEmailView : ReactiveUserControl<SendEmailViewModel>
    {
        public SendEmailView()
        {
            // Loads the controls declared in the paired markup file.
            InitializeComponent();
        }
    }
}
