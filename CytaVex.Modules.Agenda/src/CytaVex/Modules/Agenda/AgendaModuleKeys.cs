namespace CytaVex.Modules.Agenda;

/// <summary>Navigation keys of the agenda module's pages.</summary>
public static class AgendaModuleKeys
{
    public static class Agenda
    {
        public const string AgendasList = nameof(AgendasList);
    }
}
