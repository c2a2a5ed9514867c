using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;

namespace CytaVex.Modules.Settings.Views.Tabs.CompanySettingsTabs;

/// <summary>
/// The editor is built in code (<see cref="BuildLayout"/>); these are its row and cell templates.
/// </summary>
public partial class AddEditCompanyView : ReactiveUserControl<AddEditCompanyViewModel>
{
    /// <summary>The localize extension needs no service, so none is handed down.</summary>
    private void InitializeComponent() => BuildLayout(null, this);

    private static Control BuildCountryOptionItem()
    {
        var name = new TextBlock();
        BindTo(name, TextBlock.TextProperty, "Name");
        return name;
    }

    private static Control BuildEmailRow() => CreateTextBox("Email", "EnterEmail", null);

    private static Control BuildPhoneNumberRow() => CreateTextBox("PhoneNumber", "EnterPhoneNumber", null);

    /// <summary>Bank name and address on the first line, account name and number on the second.</summary>
    private static Control BuildBankAccountRow()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto")
        };
        SetStaticResource(grid, Grid.ColumnSpacingProperty, "GapDefault");
        SetStaticResource(grid, Grid.RowSpacingProperty, "GapTight");
        (string Path, int Row, int Column)[] fields =
        [
            ("BankName", 0, 0), ("BankAddress", 0, 1), ("AccountName", 1, 0), ("AccountNumber", 1, 1)
        ];
        foreach (var (path, row, column) in fields)
        {
            var textBox = CreateTextBox(path, path, null);
            Grid.SetRow(textBox, row);
            Grid.SetColumn(textBox, column);
            grid.Children.Add(textBox);
        }
        return grid;
    }

    /// <summary>Ticks the user into the company; the signed-in user's own row stays ticked.</summary>
    private static Control BuildLeadingUserCell()
    {
        var checkBox = new CheckBox
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        BindTo(checkBox, ToggleButton.IsCheckedProperty, "IsSelected", BindingMode.TwoWay);
        BindTo(checkBox, InputElement.IsEnabledProperty, "!IsNotEditable");
        return checkBox;
    }

    /// <summary>The user's role in the company, chosen among the editor's roles once ticked.</summary>
    private static Control BuildRoleCell()
    {
        var roles = new ComboBox
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = new FuncDataTemplate<object>((_, _) =>
            {
                var name = new TextBlock();
                BindTo(name, TextBlock.TextProperty, "Name");
                return name;
            })
        };
        roles.Bind(ItemsControl.ItemsSourceProperty, new Binding("DataContext.Roles")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(AddEditCompanyView) }
        });
        BindTo(roles, SelectingItemsControl.SelectedIndexProperty, "SelectedRoleIndex", BindingMode.TwoWay);
        BindTo(roles, InputElement.IsEnabledProperty, "IsSelected");

        var cell = new Grid { Children = { roles } };
        BindTo(cell, InputElement.IsEnabledProperty, "!IsNotEditable");
        return cell;
    }
}
