/*
 * Routable ReactiveUI view model for the agenda page; it keeps the host screen given at
 * construction and sets no URL segment.
 */
using cytaVex.apps.MVVM.ViewModels;
using ReactiveUI;

namespace cytaVex.Modules.Agenda.ViewModels
{
    public class AgendaViewModel : ViewModelBase, IRoutableViewModel
    {
        public string? UrlPathSegment { get; }
        
        public IScreen HostScreen { get; }


        public AgendaViewModel(IScreen hostScreen)
        {
            this.HostScreen = hostScreen;
        }
    }
}
