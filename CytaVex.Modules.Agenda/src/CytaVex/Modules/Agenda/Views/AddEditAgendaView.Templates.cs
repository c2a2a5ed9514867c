using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Clients.Dtos;

namespace CytaVex.Modules.Agenda.Views;

/// <summary>
/// The item templates of the editor's lists: enum values shown by their localized name, and the
/// client search rows (a button selecting the client, over a thin separator).
/// </summary>
public partial class AddEditAgendaView
{
    private static IDataTemplate CreateReminderLeadTemplate() => CreateLocalizedTemplate();
    private static IDataTemplate CreateAgendaTypeTemplate() => CreateLocalizedTemplate();
    private static IDataTemplate CreateProjectEntityTypeTemplate() => CreateLocalizedTemplate();

    private static IDataTemplate CreateLocalizedTemplate() => new FuncDataTemplate<object>((_, _) =>
    {
        var text = new TextBlock();
        Localize(text, TextBlock.TextProperty, new LanguageLocalizeExtension(new Binding()));
        return text;
    });

    private static ITemplate<Panel?> CreateSearchedClientsPanelTemplate() =>
        new FuncTemplate<Panel?>(() => new StackPanel());

    private static IDataTemplate CreateSearchedClientTemplate() => new FuncDataTemplate<GetClientDto>((_, _) =>
    {
        var row = new Grid { RowDefinitions = new RowDefinitions("45,1") };
        var name = new TextBlock { VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Center };
        name.Classes.Add("Body");
        SetResource(name, MarginProperty, "GapDefaultLeft");
        name.Bind(TextBlock.TextProperty, new Binding("FullName"));
        var button = new Button
        {
            Background = Avalonia.Media.Brushes.Transparent,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Left,
            Content = name
        };
        button.Classes.Add("NoMarginAndPadding");
        button.Classes.Add("SmallScale");
        button.Bind(Button.CommandProperty, new Binding("DataContext.SelectClientCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        button.Bind(Button.CommandParameterProperty, new Binding());
        row.Children.Add(button);

        var separator = new Border { Height = 1, HorizontalAlignment = HorizontalAlignment.Stretch };
        Grid.SetRow(separator, 1);
        SetResource(separator, MarginProperty, "GapTightX");
        SetResource(separator, Border.CornerRadiusProperty, "CornerRadiusControl");
        BindResource(separator, Border.BackgroundProperty, "DefaultSepartorBrush");
        row.Children.Add(separator);
        return row;
    });
}
