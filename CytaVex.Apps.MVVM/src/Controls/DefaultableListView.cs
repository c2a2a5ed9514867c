using System.Collections;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>
/// An editable list of which one row is the default (a company's e-mails, phone numbers, bank
/// accounts): each row shows through <see cref="RowTemplate"/> beside a radio button of the group
/// <see cref="GroupName"/> bound to the row's IsDefault, and a delete button
/// (<see cref="DeleteCommand"/> with the row); <see cref="AddCommand"/> adds a row.
/// </summary>
public class DefaultableListView : TemplatedControl
{
    public static readonly StyledProperty<IEnumerable> RowsProperty =
        AvaloniaProperty.Register<DefaultableListView, IEnumerable>(nameof(Rows));

    public static readonly StyledProperty<IDataTemplate> RowTemplateProperty =
        AvaloniaProperty.Register<DefaultableListView, IDataTemplate>(nameof(RowTemplate));

    public static readonly StyledProperty<ICommand> AddCommandProperty =
        AvaloniaProperty.Register<DefaultableListView, ICommand>(nameof(AddCommand));

    public static readonly StyledProperty<ICommand> DeleteCommandProperty =
        AvaloniaProperty.Register<DefaultableListView, ICommand>(nameof(DeleteCommand));

    public static readonly StyledProperty<string> GroupNameProperty =
        AvaloniaProperty.Register<DefaultableListView, string>(nameof(GroupName));

    public static readonly StyledProperty<bool> ShowRowSeparatorsProperty =
        AvaloniaProperty.Register<DefaultableListView, bool>(nameof(ShowRowSeparators));

    public IEnumerable Rows
    {
        get => GetValue(RowsProperty);
        set => SetValue(RowsProperty, value);
    }

    public IDataTemplate RowTemplate
    {
        get => GetValue(RowTemplateProperty);
        set => SetValue(RowTemplateProperty, value);
    }

    public ICommand AddCommand
    {
        get => GetValue(AddCommandProperty);
        set => SetValue(AddCommandProperty, value);
    }

    public ICommand DeleteCommand
    {
        get => GetValue(DeleteCommandProperty);
        set => SetValue(DeleteCommandProperty, value);
    }

    public string GroupName
    {
        get => GetValue(GroupNameProperty);
        set => SetValue(GroupNameProperty, value);
    }

    public bool ShowRowSeparators
    {
        get => GetValue(ShowRowSeparatorsProperty);
        set => SetValue(ShowRowSeparatorsProperty, value);
    }
}
