/*
 * A bindable upcoming-payment row holding an amount, a date and a name for display.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Home.Models;

public class UpcomingPayment : ReactiveObject
{
    public UpcomingPayment()
    {
        // Every new instance loads its own Bitmap from the packaged default avatar asset.
        ProfileImage = new Bitmap(AssetLoader.Open(new Uri("avares://Platform.UI/Assets/default_profile_avatar.png")));
    }

    [Reactive] public decimal? Amount { get; set; }

    [Reactive] public DateOnly Date { get; set; }

    [Reactive] public string FromName { get; set; }

    [Reactive] public Bitmap ProfileImage { get; set; }
}
