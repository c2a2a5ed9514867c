using CytaVex.Ai;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Files;

namespace CytaVex.Modules.Ai;

/// <summary>
/// Where the assistant's screens find the AI runtime the program built: the one gate, the consent
/// store, and a fresh engine, history and file service per caller.
/// </summary>
public static class AiRuntime
{
    public static AiGate Gate => ApplicationServiceProvider.ResolveService<AiGate>();

    public static IAiConsentStore Consent() => ApplicationServiceProvider.ResolveService<IAiConsentStore>();

    public static AiConversationEngine NewEngine() => ApplicationServiceProvider.CreatePerCallService<AiConversationEngine>();

    public static IAiChatHistory History() => ApplicationServiceProvider.CreatePerCallService<IAiChatHistory>();

    public static IFilesService Files() => ApplicationServiceProvider.CreatePerCallService<IFilesService>();
}
