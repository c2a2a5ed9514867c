using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.MVVM.Services.Application;

/// <summary>
/// Runs one long job at a time in the background (sending a campaign, pulling a model) while the
/// user goes on working; the screens show <see cref="Status"/> and can cancel it.
/// </summary>
public class BackgroundWorkService : ReactiveObject
{
    private CancellationTokenSource _cancellation;

    public static BackgroundWorkService Instance { get; } = new();

    [Reactive] public bool IsBusy { get; private set; }

    [Reactive] public bool CanCancel { get; private set; }

    /// <summary>
    /// The running job's last progress, or how the last job ended.
    /// </summary>
    [Reactive] public string Status { get; private set; }

    /// <summary>
    /// Key of the running job.
    /// </summary>
    [Reactive] public string JobKey { get; private set; }

    /// <summary>
    /// Starts <paramref name="work"/> unless a job is already running, in which case nothing
    /// starts and the answer is false. The job reports progress as text and returns the text of
    /// its outcome; a failure's message is read as a language key.
    /// </summary>
    public bool TryRun(string startStatus, string jobKey, Func<IProgress<string>, CancellationToken, Task<string>> work)
    {
        if (IsBusy) return false;

        var cancellation = _cancellation = new CancellationTokenSource();
        IsBusy = true;
        CanCancel = true;
        JobKey = jobKey;
        Status = startStatus;

        var progress = new Progress<string>(text => Dispatcher.UIThread.Post(() => Status = text));
        _ = Task.Run(async () =>
        {
            string outcome;
            try
            {
                outcome = await work(progress, cancellation.Token);
            }
            catch (OperationCanceledException)
            {
                outcome = LanguageLocalizer.Instance["BackgroundWorkCancelled"];
            }
            catch (Exception exception)
            {
                AppLog.Error(exception, "Background job {JobKey} failed", jobKey);
                outcome = LanguageLocalizer.Instance[exception.Message];
            }

            Dispatcher.UIThread.Post(() =>
            {
                Status = outcome;
                CanCancel = false;
                JobKey = null;
                IsBusy = false;
            });
        });
        return true;
    }

    public void Cancel()
    {
        _cancellation?.Cancel();
        CanCancel = false;
    }
}
