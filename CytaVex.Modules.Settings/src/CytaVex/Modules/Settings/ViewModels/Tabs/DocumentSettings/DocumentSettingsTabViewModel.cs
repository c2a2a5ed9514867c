/*
 * View model for the document settings tab; it holds no state, commands or loading logic.
 */
using cytaVex.apps.MVVM.ViewModels;

namespace cytaVex.Modules.Settings.ViewModels.Tabs.DocumentSettings
{
    public class DocumentSettingsTabViewModel : ViewModelBase
    {
        public DocumentSettingsTabViewModel()
        {
        }
    }
}
