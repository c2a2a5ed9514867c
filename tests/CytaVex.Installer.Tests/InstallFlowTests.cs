/*
 * Drives the InstallFlow state machine with FlowEvent values and checks the resulting Page, IsBusy
 * and ValidationError. The normal path is Welcome, then Next to Options, Install to Progress, and
 * Succeeded or Failed to Success or Failure. An event that the current page does not allow throws
 * InvalidOperationException.
 */
using CytaVex.Installer.Core;

namespace CytaVex.Installer.Tests;

public sealed class InstallFlowTests
{
    [Fact]
    public void TheWizardRunsFromWelcomeThroughProgressToSuccess()
    {
        var flow = new InstallFlow();

        flow.Handle(FlowEvent.Next);
        flow.Handle(FlowEvent.Install);
        Assert.Equal(InstallPage.Progress, flow.Page);
        Assert.True(flow.IsBusy);

        flow.Handle(FlowEvent.Succeeded);
        Assert.Equal(InstallPage.Success, flow.Page);
        Assert.False(flow.IsBusy);
    }

    [Fact]
    public void InstallingSqlExpressWithBadChoicesStaysOnOptionsUntilTheyAreFixed()
    {
        // A whitespace-only instance name counts as missing, and the eight-character password is
        // valid, so the instance check fails first.
        var flow = new InstallFlow { InstallSqlExpress = true, SqlInstanceName = " ", SqlSaPassword = "abcdefgh" };
        flow.Handle(FlowEvent.Next);

        flow.Handle(FlowEvent.Install);
        Assert.Equal(Loc.T("InstanceRequired"), flow.ValidationError);

        flow.SqlInstanceName = "CYTAVEX";
        // A login with a space is refused. The checks run in order (instance, login, password),
        // and each error shows only once the earlier ones pass.
        flow.SqlLogin = "office admin";
        flow.Handle(FlowEvent.Install);
        Assert.Equal(Loc.T("LoginInvalid"), flow.ValidationError);

        flow.SqlLogin = "cytavex";
        // Seven characters is refused and "abcdefgh" passes below, so the minimum length is eight.
        flow.SqlSaPassword = "abcdefg";
        flow.Handle(FlowEvent.Install);
        Assert.Equal(Loc.T("SaPasswordTooShort"), flow.ValidationError);
        Assert.Equal(InstallPage.Options, flow.Page);
        Assert.False(flow.IsBusy);

        flow.SqlSaPassword = "abcdefgh";
        flow.Handle(FlowEvent.Install);
        Assert.Null(flow.ValidationError);
        Assert.Equal(InstallPage.Progress, flow.Page);
    }

    [Fact]
    public void AFailedRunEndsOnFailureAndTheEndPagesAcceptNothing()
    {
        var flow = new InstallFlow();
        flow.Handle(FlowEvent.Next);
        flow.Handle(FlowEvent.Install);

        // While on Progress, the run can be neither cancelled nor sent back.
        Assert.Throws<InvalidOperationException>(() => flow.Handle(FlowEvent.Cancel));
        Assert.Throws<InvalidOperationException>(() => flow.Handle(FlowEvent.Back));

        flow.Handle(FlowEvent.Failed);
        Assert.Equal(InstallPage.Failure, flow.Page);
        Assert.False(flow.IsBusy);
        Assert.Throws<InvalidOperationException>(() => flow.Handle(FlowEvent.Next));
    }

    [Fact]
    public void BackReturnsToWelcomeAndCancelGivesUp()
    {
        var flow = new InstallFlow();
        flow.Handle(FlowEvent.Next);
        flow.Handle(FlowEvent.Back);
        Assert.Equal(InstallPage.Welcome, flow.Page);

        // Cancel on Welcome ends on Failure, the same end page as a failed run.
        flow.Handle(FlowEvent.Cancel);
        Assert.Equal(InstallPage.Failure, flow.Page);
    }
}
