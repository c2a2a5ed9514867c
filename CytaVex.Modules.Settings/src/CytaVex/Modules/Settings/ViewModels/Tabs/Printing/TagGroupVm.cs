using System.Collections.ObjectModel;
using System.Reactive;

using CytaVex.Print.Documents;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Printing;

public sealed record PageOption(string Key, string Name);

/// <summary>
/// Group of the tag list, built from a <see cref="DocumentTagGroup"/>; it can be
/// expanded, and an expanded repeating group offers a table.
/// </summary>
public sealed class TagGroupVm : ReactiveObject
{
	public TagGroupVm(DocumentTagGroup group, bool expanded)
	{
		Key = group.Key;
		Name = group.Name;
		RepeatOver = group.RepeatOver;
		RowAlias = group.RowAlias;
		// The collection is new, so changes to it leave the group's own list untouched.
		Tags = [.. group.Tags];

		IsExpanded = expanded;
		ToggleCommand = ReactiveCommand.Create(() => { IsExpanded = !IsExpanded; });

		// The table offer belongs to an expanded repeating group.
		this.WhenAnyValue(vm => vm.IsExpanded)
			.Subscribe(_ => this.RaisePropertyChanged(nameof(ShowsTableOffer)));
	}

	public string? Key { get; }
	public string Name { get; }
	public ObservableCollection<DocumentTag> Tags { get; }

	/// <summary>
	/// Source iterated by a repeating group; empty for simple groups.
	/// </summary>
	public string RepeatOver { get; }

	/// <summary>
	/// Alias of the repeating loop's line.
	/// </summary>
	public string RowAlias { get; }

	/// <summary>True for a repeating group.</summary>
	public bool Repeats => !string.IsNullOrEmpty(RepeatOver);
	[Reactive] public bool IsExpanded { get; set; }
	public ReactiveCommand<Unit, Unit> ToggleCommand { get; }

	/// <summary>
	/// An expanded repeating group shows the table offer.
	/// </summary>
	public bool ShowsTableOffer => IsExpanded && Repeats;
}
