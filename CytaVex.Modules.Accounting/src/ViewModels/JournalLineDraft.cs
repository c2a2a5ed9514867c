/*
 * Holds one journal line while it is entered: an optional account option plus debit and credit
 * amounts, each raising ReactiveUI change notifications for bound views.
 */
using System.Reactive;

using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>One line being typed.</summary>
public class JournalLineDraft : ReactiveObject
{
    [Reactive] public AccountOption? Account { get; set; }
    [Reactive] public decimal Debit { get; set; }
    [Reactive] public decimal Credit { get; set; }
}
