/*
 * Drives a small rename dialog: the title is looked up from a resource key, the name field starts
 * with the current name, and the two commands hand the result or a cancel to callbacks supplied by
 * the caller.
 */
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace CytaVex.Modules.Promotions.ViewModels.AddEditProject
{
    /// <summary>
    /// Small modal to give a unit its own name.
    /// </summary>
    public class RenameUnitViewModel : ViewModelBase
    {
        #region Fields

        private readonly Func<string, Task> _renameAction;
        private readonly Func<Task> _cancelAction;

        #endregion

        #region Properties

        [Reactive] public string Title { get; set; }
        [Reactive] public string Name { get; set; }

        public ReactiveCommand<Unit, Unit> RenameCommand => ReactiveCommand.CreateFromTask(async () =>
        {
            // Surrounding spaces are removed, so "  Lot A " is passed as "Lot A"; a null, empty or
            // all-space name ends the command without calling the rename callback.
            string name = (Name ?? string.Empty).Trim();
            if (name.Length == 0) return;
            await _renameAction.Invoke(name);
        });

        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.CreateFromTask(async () => await _cancelAction.Invoke());

        #endregion

        #region Constructor

        public RenameUnitViewModel(string titleKey, string currentName, Func<string, Task> renameAction, Func<Task> cancelAction)
        {
            _renameAction = renameAction;
            _cancelAction = cancelAction;

            // The caller passes a localization key, not the displayed text.
            Title = LanguageLocalizer.Instance[titleKey];
            Name = currentName;
        }

        #endregion
    }
}
