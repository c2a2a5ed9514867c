/*
 * Treasury settings tab view model with no state or commands.
 */
using CytaVex.Apps.MVVM.ViewModels;


namespace CytaVex.Modules.Settings.ViewModels.Tabs.Treasury;

public class TreasuryTabViewModel : ViewModelBase
{
}
