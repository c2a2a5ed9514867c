using CytaVex.Carriers;
using CytaVex.Modularity;

namespace CytaVex.Apps.MVVM.Services.Ai;

/// <summary>
/// A link to a carrier (a project, a site…) in an assistant's answer, which the chat shows as a
/// record the user can open.
/// </summary>
public static class AiCarrierLink
{
    public static string For(CarrierRef carrier, string label) =>
        AiToolFormat.Link(carrier.Kind, carrier.Id, label);
}
