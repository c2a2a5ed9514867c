/*
 * View model for a message dialog: exposes a title and message as reactive properties, and a
 * cancel command that closes the dialog window and sets IsSuccess to false on the main window's
 * view model.
 */
using Avalonia.Controls;
using ReactiveUI;
using cytaVex.apps.MVVM.ViewModels;
using System.Reactive;

namespace cytaVex.Modules.Projects.ViewModels.Project.Tabs.Apartments
{
    public class MessageBoxViewModel : ViewModelBase
    {
        public Window window;

        public MessageBoxViewModel(string message = "", string title = "Message Box", IScreen screen = null)
        {
            // The view must bind the dialog window itself as the command parameter, since
            // CancelButton closes whichever window it receives.
            CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
            Message = message;
            Title = title;    
        }
        public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }
        private void CancelButton(Window window)
        {
            // The cast below requires the main window's DataContext to be a ViewModelBase.
            window.Close();
            ((cytaVex.apps.MVVM.ViewModels.ViewModelBase)this.Desktop.MainWindow.DataContext).IsSuccess = false;
        }

        [ReactiveUI.Fody.Helpers.Reactive]
        public string Title { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        public string Message { get; set; }
    }
}
