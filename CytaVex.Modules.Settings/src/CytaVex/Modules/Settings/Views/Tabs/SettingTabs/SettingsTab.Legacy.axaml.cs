using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Avalonia.ReactiveUI;
using ReactiveUI;
using cytaVex.apps.MVVM.Controls.ViewModels;
using cytaVex.apps.MVVM.Controls.Views;
using cytaVex.Enums;
using cytaVex.Modules.Settings.ViewModels.Tabs.Setting;

namespace cytaVex.Modules.Settings.Views.Tabs.SettingTabs;

// Make the control generic over the expected ViewModel type.
public class SettingsTab : ReactiveUserControl<SettingTabViewModel>
{
    private SettingTabViewModel _viewModel = null!;

    public SettingsTab()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            _viewModel = DataContext as SettingTabViewModel ?? throw new InvalidOperationException(
                "DataContext is not set or is not of type SettingTabViewModel.");

            d(_viewModel.ShowSettingDeleteDialog.RegisterHandler(DoShowDeleteDialogAsync)); 
        }); 
    }

    private async Task DoShowDeleteDialogAsync(
        IInteractionContext<DeleteWindowViewModel, DeleteWindowViewModel?> interaction)
    {
        var dialog = new DeleteWindow {DataContext = interaction.Input};

        if (Avalonia.Application.Current?.ApplicationLifetime is not
            Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime lifetime)
            return;

        var result = await dialog.ShowDialog<DeleteWindowViewModel?>(lifetime.MainWindow!);
        interaction.SetOutput(result);
        await _viewModel.LoadSettings(EnumAppartmentSetting.Mode);
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.2.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
       if(loadXaml) global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
    }
}
