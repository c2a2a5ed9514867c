using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Crm;

namespace CytaVex.Apps.Module.Clients.ViewModels;

/// <summary>Una fila de la previsualització de la importació de clients.</summary>
public sealed class ImportRowModel
{
    /// <summary>Crea el <see cref="ImportRowModel"/> enllaçat a una fila parsejada.</summary>
    public ImportRowModel(ImportRowDto dto) => Dto = dto;

    /// <summary>Fila parsejada original (per confirmar l'import).</summary>
    public ImportRowDto Dto { get; }

    /// <summary>Número de línia de la fila.</summary>
    public int LineNumber => Dto.LineNumber;
    /// <summary>Nom complet importat.</summary>
    public string FullName => Dto.FullName;
    /// <summary>Telèfon importat.</summary>
    public string? Phone => Dto.Phone;
    /// <summary>Email importat.</summary>
    public string? Email => Dto.Email;

    /// <summary>Cert si la fila és nova i s'importarà.</summary>
    public bool IsNew => Dto.Status == ImportRowStatus.New;

    /// <summary>Etiqueta de l'estat.</summary>
    public string StatusLabel => LanguageLocalizer.Instance[$"Import{Dto.Status}"];

    /// <summary>Motiu quan està en avís.</summary>
    public string Problem => Dto.Problem ?? string.Empty;

    /// <summary>Indica si <see cref="Problem"/> s'ha d'ensenyar.</summary>
    public bool HasProblem => !string.IsNullOrEmpty(Dto.Problem);

    /// <summary>Brush de l'accent segons l'estat (verd=nova, daurat=en avís).</summary>
    public string AccentBrushKey => IsNew ? "GreenBrush" : "GoldBrush";
}
