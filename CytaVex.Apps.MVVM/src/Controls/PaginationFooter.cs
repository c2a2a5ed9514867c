using Avalonia.Controls.Primitives;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>
/// The footer of a paged list. It has no properties of its own: its template binds the paging
/// state and commands of its data context, a PagedListViewModelBase (TotalItems, PaginationText,
/// PreviousPageCommand, NextPageCommand).
/// </summary>
public class PaginationFooter : TemplatedControl
{
}
