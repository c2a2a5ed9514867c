using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Print.Documents;

namespace CytaVex.Apps.MVVM.Controls.ViewModels;

/// <summary>
/// Prints one of the company's own documents about a record: the user picks among the documents
/// made for that kind of record (<c>subjectKey</c>), then <c>open</c> fills and opens it. With a
/// single document there is nothing to pick; with none the user is told where to make one.
/// </summary>
public static class CompanyDocumentPicker
{
    public static async Task OpenAsync(string subjectKey, Func<string, Task> open)
    {
        var documents = await ApplicationServiceProvider.CreatePerCallService<ICompanyDocumentService>()
            .ForSubjectAsync(subjectKey);

        switch (documents.Count)
        {
            case 0:
                await ViewModelBase.ShowAlertAsync(LanguageLocalizer.Instance["NoCompanyDocumentForSubject"]);
                return;
            case 1:
                await open(documents[0].Key);
                return;
        }

        var owner = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (owner is null) return;

        var window = new CompanyDocumentPickerWindow { DataContext = documents };
        if (await window.ShowDialog<CompanyDocumentRow>(owner) is { } chosen)
            await open(chosen.Key);
    }
}
