/*
 * Opens ConfirmationWindow modally over a shown owner, with a ConfirmationViewModel as its
 * DataContext, and drives its reactive commands directly. System.Reactive.Linq lets the observable
 * from Execute be awaited. The task from ShowDialog completes when the window closes, giving the
 * view model on confirm and null on cancel.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;

namespace CytaVex.Apps.MVVM.Tests.Core;

/// <summary>
/// The confirmation dialog runs the action only when the user confirms, and tells the caller
/// which button closed it.
/// </summary>
public class ConfirmationWindowTests
{
    [AvaloniaFact]
    public async Task Confirming_runs_the_action_and_cancelling_does_not()
    {
        var owner = new Window();
        owner.Show();
        var deletions = 0;
        var cancellations = 0;

        // Both callbacks only count calls. The Delete nature makes IsDestructive true.
        var confirm = new ConfirmationViewModel(() => { deletions++; return Task.CompletedTask; },
            "Delete?", ConfirmationNature.Delete, onCancel: () => { cancellations++; return Task.CompletedTask; });
        var confirmed = new ConfirmationWindow { DataContext = confirm }.ShowDialog<ConfirmationViewModel>(owner);
        await confirm.ConfirmCommand.Execute();

        Assert.Same(confirm, await confirmed);
        Assert.True(confirm.IsDestructive);

        var cancel = new ConfirmationViewModel(() => { deletions++; return Task.CompletedTask; }, "Delete?");
        var cancelled = new ConfirmationWindow { DataContext = cancel }.ShowDialog<ConfirmationViewModel>(owner);
        await cancel.CancelCommand.Execute();

        // deletions at 1 shows that the cancelled dialog never ran its action, and cancellations
        // at 0 shows that confirming did not run onCancel.
        Assert.Null(await cancelled);
        Assert.Equal(1, deletions);
        Assert.Equal(0, cancellations);
        owner.Close();
    }
}
