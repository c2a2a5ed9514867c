/*
 * Unit tests, with no hub, services or window, for the rules behind two settings editors: contact
 * lists with a single default entry, and the permission matrix that lists only the rights each
 * resource declares.
 */
using CytaVex.Company;
using CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;
using CytaVex.Modules.Settings.ViewModels.Tabs.Roles;

namespace CytaVex.Modules.Settings.Tests;

/// <summary>The rules the company and role editors rest on.</summary>
public class SettingsRuleTests
{
    [Fact]
    public void Contact_lists_keep_one_default_drop_blank_rows_and_hand_the_default_on_when_it_is_deleted()
    {
        var editor = new CompanyContactEditor();
        // There is only one phone number, so a default index of 7 is out of range, and the
        // assertion below expects the default to fall back to row 0.
        editor.Load(new CompanyContactData { Emails = ["a@x.example", "b@x.example"], DefaultEmailIndex = 1, PhoneNumbers = ["0550"], DefaultPhoneNumberIndex = 7 });
        Assert.True(editor.Emails.Rows[1].IsDefault);
        Assert.True(editor.PhoneNumbers.Rows[0].IsDefault);

        editor.Emails.AddCommand.Execute().Subscribe();
        // The new row stays blank and the deleted row is the default. Saving should therefore give
        // just the first address, with the default handed on to index 0.
        editor.Emails.DeleteCommand.Execute(editor.Emails.Rows[1]).Subscribe();
        var data = editor.ToContactData();
        Assert.Equal(["a@x.example"], data.Emails);
        Assert.Equal(0, data.DefaultEmailIndex);
    }

    [Fact]
    public void The_permission_matrix_grants_only_the_rights_a_resource_declares()
    {
        var matrix = new PermissionMatrix(["Permissions.Clients.Clients", "Permissions.Clients.Clients.View", "Permissions.Settings.Logs.View"]);
        var logs = matrix.Rows.Single(row => row.Key == "Permissions.Settings.Logs");
        // The Logs resource declares only View, so no manage right is offered, and SetAll(true)
        // grants just that one right.
        Assert.False(logs.IsCanManageVisible);
        logs.SetAll(true);
        Assert.Equal(["Permissions.Settings.Logs.View"], logs.Granted());

        matrix.SelectedModule = "Clients";
        matrix.Apply();
        Assert.Equal(["Permissions.Clients.Clients"], matrix.Visible.Select(row => row.Key));
    }
}
