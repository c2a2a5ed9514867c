using System.Windows.Input;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modularity;
using ReactiveUI;

namespace CytaVex.Apps.MVVM.Controls.Ai;

/// <summary>
/// The assistant's quick actions on one record (e.g. "draft a listing ad" on a listing): the
/// actions the modules offer for its entity type that the user may run
/// (<see cref="AiQuickActionRegistry.For"/>). Running one asks the assistant; the answer goes to
/// <c>insertIntoField</c> when the screen gave one, else it is shown in an alert.
/// </summary>
public class AiActionsMenu
{
    private AiActionsMenu(IReadOnlyList<Entry> entries)
    {
        Entries = entries;
    }

    public IReadOnlyList<Entry> Entries { get; }

    public bool HasAny => Entries.Count > 0;

    /// <param name="entityType">The record's entity type, as the actions name it ("listing").</param>
    /// <param name="entityId">The record.</param>
    /// <param name="title">The record's name, shown with the answer.</param>
    /// <param name="insertIntoField">Takes the answer of a successful action (the action, its text).</param>
    public static AiActionsMenu For(string entityType, Guid entityId, string title,
        Func<IAiQuickAction, string, Task> insertIntoField = null)
    {
        AiQuickActionRegistry registry;
        try
        {
            registry = ApplicationServiceProvider.ResolveService<AiQuickActionRegistry>();
        }
        catch (InvalidOperationException)
        {
            return new AiActionsMenu([]);
        }

        var entries = new List<Entry>();
        foreach (var action in registry.For(entityType))
        {
            entries.Add(new Entry(LanguageLocalizer.Instance[action.TitleKey], ReactiveCommand.CreateFromTask(async () =>
            {
                var result = await ApplicationServiceProvider.ResolveService<AiQuickActionRegistry>().RunAsync(action, entityId);
                if (result.Succeeded && insertIntoField != null)
                    await insertIntoField(action, result.Text);
                else
                    await ViewModelBase.ShowAlertAsync(string.IsNullOrEmpty(title) ? result.Text : title + "\n\n" + result.Text);
            })));
        }
        return new AiActionsMenu(entries);
    }

    /// <summary>One action of the menu: its title and the command that runs it.</summary>
    public sealed record Entry(string Title, ICommand RunCommand);
}
