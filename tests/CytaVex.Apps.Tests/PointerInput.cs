using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;

namespace CytaVex.Apps.Tests;

/// <summary>The user's pointer on the headless screen.</summary>
public static class PointerInput
{
    /// <summary>A left press and release at the control's centre, then the work they queue.</summary>
    public static void Click(TopLevel root, Control control)
    {
        var centre = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), root)!.Value;
        root.MouseDown(centre, MouseButton.Left);
        root.MouseUp(centre, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }
}
