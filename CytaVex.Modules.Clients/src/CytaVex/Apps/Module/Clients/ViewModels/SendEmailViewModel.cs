/*
 * Composes and sends a single e-mail, pre-filled from the context's recipient and optionally from
 * a chosen template. Loading checks whether the transport is configured and fetches the templates.
 * Every edit to Subject or Body re-renders them against the context data to list the placeholders
 * left unresolved, and resets any pending confirmation. Sending checks the recipient, then needs a
 * second press when placeholders remain, and renders again before handing the message to the
 * transport. On success it records the message against the context's party when there is one, then
 * closes the panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Clients.ViewModels;

/// <summary>
///     One-off e-mail to a single recipient, optionally filled from a template.
/// </summary>
public class SendEmailViewModel : LazyLoadedViewModelBase
{
    private readonly IEmailTransport _transport;
    private readonly IEmailTemplateAppService _templates;
    private readonly IPartyInteractionAppService _interactions;

    /// <summary>The person the message is about — used to fill the template placeholders.</summary>
    private readonly SendEmailContext _context;

    public SendEmailViewModel(IEmailTransport transport,
                              IEmailTemplateAppService templates,
                              IPartyInteractionAppService interactions,
                              SendEmailContext context)
    {
        _transport     = transport;
        _templates     = templates;
        _interactions  = interactions;
        _context       = context;
        // The recipient comes from the context but stays editable, and SendAsync reads the edited
        // value.
        ToAddress      = context.ToAddress;
        ToName         = context.ToName;
        SendCommand    = ReactiveCommand.CreateFromTask(SendAsync);
        AttachCommand  = ReactiveCommand.CreateFromTask(AttachAsync);
        // AttachAsync adds paths without checking for duplicates, so the same path can appear
        // twice; Remove takes out only its first occurrence.
        RemoveAttachmentCommand = ReactiveCommand.Create<string>(path => Attachments.Remove(path));
        CloseCommand   = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<SendEmailViewModel>());

        // Choosing a template overwrites whatever Subject and Body hold. Clearing the selection to
        // null leaves the text as it is.
        this.WhenAnyValue(x => x.SelectedTemplate).Subscribe(_ => ApplyTemplate());
        // Re-evaluated as the text is written, so the missing-variable warning stays in step.
        this.WhenAnyValue(x => x.Subject, x => x.Body).Subscribe(_ => RefreshResolution());

        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        // IsConfigured has a plain setter, so it and the CanSend value derived from it are raised
        // by hand below. Templates is reactive and notifies on its own.
        IsConfigured = await _transport.IsConfiguredAsync();
        Templates    = await _templates.GetAllAsync();
        this.RaisePropertyChanged(nameof(IsConfigured));
        this.RaisePropertyChanged(nameof(CanSend));

        Loaded(true);
    }

    [Reactive] public string ToAddress { get; set; }
    [Reactive] public string? ToName { get; set; }

    [Reactive] public List<EmailTemplateDto> Templates { get; set; } = new();
    [Reactive] public EmailTemplateDto? SelectedTemplate { get; set; }

    [Reactive] public string Subject { get; set; } = string.Empty;
    [Reactive] public string Body    { get; set; } = string.Empty;

    /// <summary>Paths of the documents the message carries along with it.</summary>
    [Reactive] public ObservableCollection<string> Attachments { get; set; } = new();

    public bool IsConfigured { get; private set; }

    /// <summary>
    /// Depends only on the transport check; a blank recipient or unresolved placeholders are
    /// handled inside SendAsync instead.
    /// </summary>
    public bool CanSend => IsConfigured;

    public string NotConfiguredText => LanguageLocalizer.Instance["SmtpNotVerified"];

    [Reactive] public string UnresolvedText { get; set; } = string.Empty;

    public bool HasUnresolved => !string.IsNullOrEmpty(UnresolvedText);

    /// <summary>
    /// Set by the first press of Send while placeholders remain unresolved. Any later edit of
    /// Subject or Body clears it, so the user is asked again about the new text.
    /// </summary>
    [Reactive] public bool IsConfirmingUnresolved { get; set; }

    public string SendButtonText => IsConfirmingUnresolved
        ? LanguageLocalizer.Instance["SendAnyway"]
        : LanguageLocalizer.Instance["Send"];

    [Reactive] public string Message       { get; set; } = string.Empty;
    [Reactive] public bool   IsMessageAnError { get; set; }
    public bool HasMessage => !string.IsNullOrEmpty(Message);
    public string MessageBrushKey => IsMessageAnError ? "RedBrush" : "GreenBrush";

    public ReactiveCommand<Unit, Unit> SendCommand { get; }
    public ReactiveCommand<Unit, Unit> AttachCommand { get; }
    public ReactiveCommand<string, Unit> RemoveAttachmentCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    private void ApplyTemplate()
    {
        if (SelectedTemplate is null) return;
        Subject = SelectedTemplate.Subject;
        Body    = SelectedTemplate.Body;
    }

    private void RefreshResolution()
    {
        // Example: if the names A and B have no value in the context data, they are wrapped as
        // "{A}, {B}" and placed into the localized warning.
        var rendered   = EmailTemplateRenderer.Render(Subject, Body, _context.Data);
        UnresolvedText = rendered.HasUnresolved
            ? string.Format(LanguageLocalizer.Instance["EmailTemplateUnresolved"],
                string.Join(", ", rendered.Unresolved.Select(v => "{" + v + "}")))
            : string.Empty;
        IsConfirmingUnresolved = false;
        // HasUnresolved and SendButtonText are computed, so they are raised by hand whenever their
        // inputs change.
        this.RaisePropertyChanged(nameof(HasUnresolved));
        this.RaisePropertyChanged(nameof(SendButtonText));
    }

    private async Task AttachAsync()
    {
        // Outside a classic desktop lifetime there is no main window to host a picker, so nothing
        // is attached.
        if (Application.Current?.ApplicationLifetime
            is not IClassicDesktopStyleApplicationLifetime desktop) return;

        var chosen = await TopLevel.GetTopLevel(desktop.MainWindow!)!.StorageProvider.OpenFilePickerAsync(
            new FilePickerOpenOptions { AllowMultiple = true });

        // Only entries that are local files are kept, and each is stored by its local path.
        foreach (var file in chosen.Where(f => f.Path.IsFile))
            Attachments.Add(file.Path.LocalPath);
    }

    private async Task SendAsync()
    {
        // A blank or whitespace-only recipient stops the send before the placeholder check or any
        // transport call.
        if (string.IsNullOrWhiteSpace(ToAddress))
        {
            Report(LanguageLocalizer.Instance["EmailRecipientRequired"], isError: true);
            return;
        }

        // An unresolved {placeholder} would otherwise reach the recipient verbatim — that is not
        // a risk it is safe to take quietly. Asked once, not on every press.
        if (HasUnresolved && !IsConfirmingUnresolved)
        {
            // This press only arms the confirmation and changes the button text; the next press,
            // with no edit in between, sends.
            IsConfirmingUnresolved = true;
            this.RaisePropertyChanged(nameof(SendButtonText));
            Report(LanguageLocalizer.Instance["EmailConfirmUnresolved"], isError: true);
            return;
        }

        try
        {
            // Rendered again at send time, so the message matches the current text rather than an
            // earlier preview.
            var rendered = EmailTemplateRenderer.Render(Subject, Body, _context.Data);

            // The attachments are spread into a new collection, so later edits to the list do not
            // reach the message.
            await _transport.SendAsync(new EmailMessage(
                ToAddress.Trim(),
                ToName,
                rendered.Subject,
                rendered.Body,
                [..Attachments]), "message");

            // Filed against the person it was about, so the message lives in their own
            // conversation — but only when there is one. A failure there must neither undo an
            // e-mail that was actually delivered nor fail this one.
            if (_context.Party is { } party)
                try
                {
                    // The interaction stores the rendered subject and body, which is the text the
                    // recipient got rather than the template with placeholders.
                    await _interactions.LogAsync(new CreatePartyInteractionDto
                    {
                        Party      = party,
                        Type       = InteractionType.Email,
                        Direction  = InteractionDirection.Outbound,
                        Subject    = rendered.Subject,
                        Notes      = rendered.Body,
                        OccurredAt = DateTime.Now
                    });
                }
                catch (Exception ex)
                {
                    AppLog.Error(ex, "Fil du contact après envoi d'e-mail");
                }

            // The success report and the close both come after the optional logging, whose
            // failures are only logged.
            Report(LanguageLocalizer.Instance["EmailSent"], isError: false);
            SlidingContentService.Instance.CloseSlidingContent(this);
        }
        catch (Exception e)
        {
            AppLog.Error(e, "Envoi d'un message ponctuel");
            // The exception's message is looked up as a localization key to produce the text
            // shown.
            Report(LanguageLocalizer.Instance[e.Message], isError: true);
        }
    }

    private void Report(string message, bool isError)
    {
        // HasMessage and MessageBrushKey are computed from these two values, so they are raised by
        // hand right after them.
        Message          = message;
        IsMessageAnError = isError;
        this.RaisePropertyChanged(nameof(HasMessage));
        this.RaisePropertyChanged(nameof(MessageBrushKey));
    }
}
