using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

/// <summary>
/// Joins the editor's pieces: the invoice line row (<c>LineRowTemplate.Build</c>) under the
/// markup's line list, and the account entry of its picker (<see cref="BuildLabelTextBlock"/>).
/// </summary>
public partial class AddEditInvoiceView
{
    protected override void OnInitialized()
    {
        base.OnInitialized();
        LinesList.ItemTemplate = new FuncDataTemplate<InvoiceLineEditor>((_, _) => (Control)LineRowTemplate.Build(new ResourceScope(this)));
    }

    private partial class LineRowTemplate
    {
        public static object BuildAccountItem(IServiceProvider serviceProvider) => BuildLabelTextBlock();
    }

    /// <summary>Resolves the row's static resources from this view and the application.</summary>
    private sealed class ResourceScope(StyledElement owner) : IServiceProvider, IAvaloniaXamlIlParentStackProvider
    {
        public IEnumerable<object> Parents => Application.Current is { } app ? [owner, app] : [owner];
        public object? GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
    }
}
