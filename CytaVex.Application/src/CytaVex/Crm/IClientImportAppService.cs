/*
 * Declares a two-step import: a preview of the raw file text, then an import of the chosen rows.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Crm;

public interface IClientImportAppService
{
    Task<ImportPreviewDto> PreviewAsync(string fileText);

    Task<ImportResultDto> ImportAsync(IReadOnlyList<ImportRowDto> rows);
}

public enum ImportRowStatus
{
    New,
    Duplicate,
    DuplicateInFile,
    Invalid
}
