/*
 * Avalonia code-behind for the email templates settings tab, typed to its ReactiveUI view model.
 */
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.EmailTemplates;

namespace CytaVex.Modules.Settings.Views.Tabs.EmailTemplates;

public partial class EmailTemplatesTabView : ReactiveUserControl<EmailTemplatesTabViewModel>
{
    public EmailTemplatesTabView()
    {
        // Loads the controls declared in the paired AXAML markup.
        InitializeComponent();
    }
}
