/*
 * Code-behind for the Banks tab view, typed to BanksTabViewModel; its constructor only loads the
 * view's markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.Banks;

namespace CytaVex.Modules.Settings.Views.Tabs.Banks;

public partial class BanksTabView : ReactiveUserControl<BanksTabViewModel>
{
    public BanksTabView()
    {
        InitializeComponent();
    }
}
