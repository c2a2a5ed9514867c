namespace CytaVex.Modules.Settings.ViewModels.Tabs.Realtime;

/// <summary>One workstation user in the realtime roster, and the page they have open.</summary>
public sealed record ConnectedPerson(string Name, string Screen);
