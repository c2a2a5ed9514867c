/*
 * Avalonia window whose constructor only loads the controls declared in its paired markup.
 */
using Avalonia.Controls;
using Splat;
using CytaVex.Apps.MVVM.Extensions;

namespace CytaVex.Modules.Settings.Views.Tabs.UserTabs;

public partial class ResetPasswordDialogWindow : Window
{
    public ResetPasswordDialogWindow()
    {
        InitializeComponent();
    }
}
