using Avalonia.Controls;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments
{
    /// <summary>
    /// View-model for a modal message box; its only action is cancel, which both closes the dialog
    /// and reports failure to the main window's view-model.
    /// </summary>
    public class MessageBoxViewModel : ViewModelBase
    {
        /// <summary>
        /// The reference to the current window.
        /// </summary>
        public Window window;

        /// <summary>
        /// Initializes a new instance of a message box view-model which is
        /// accessible to message box views.
        /// </summary>
        /// <param name="message">The message which this view-model should display.</param>
        /// <param name="title">The title which this view-model should display.</param>
        /// <param name="screen">The router managing navigation of this view-model.</param>
        public MessageBoxViewModel(string message  = "", string title = "Message Box", IScreen? screen = default)
        {
            // The command takes the window as its parameter, so the view must bind the dialog
            // itself as the command parameter; the unrelated public window field is not used here.
            CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
            Message = message;
            Title = title;
        }

        /// <summary>
        /// Gets the command which should be invoked when the user wants to
        /// cancel.
        /// </summary>
        public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }

        /// <summary>
        /// Called in response to the cancel button being clicked.
        /// </summary>
        /// <param name="window">The relevant window.</param>
        private void CancelButton(Window window)
        {
            // Closing comes first; the cast below assumes the main window's data context derives
            // from ViewModelBase and throws if any link is null.
            window.Close();
            ((ViewModelBase)Desktop!.MainWindow!.DataContext!).IsSuccess = false;
        }

        /// <summary>
        /// Gets or sets title for this message box.
        /// </summary>
        [Reactive]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets message of this message box.
        /// </summary>
        [Reactive]
        public string Message { get; set; }

    }
}
