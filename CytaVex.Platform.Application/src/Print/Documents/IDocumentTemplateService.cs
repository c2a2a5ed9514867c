/*
 * Declares the editing of document templates: listing and loading them per language, resetting
 * one, saving its blocks, setting its page, and previewing a given body as text or as an image.
 */
using CytaVex.Enums;

namespace CytaVex.Print.Documents;

public interface IDocumentTemplateService
{
    Task<IReadOnlyList<DocumentTemplateRow>> GetAllAsync(Language language);

    Task<DocumentTemplateEditor> GetAsync(string documentKey, Language language);

    Task ResetAsync(string documentKey);

    /// <summary>
    /// The result is a list of TemplateProblem entries.
    /// </summary>
    Task<IReadOnlyList<TemplateProblem>> SaveBlocksAsync(string documentKey, IReadOnlyList<DocumentBlock> blocks);

    Task SetPageAsync(string documentKey, string page);

    Task<string> PreviewAsync(string documentKey, string body, Language language);

    Task<string> PreviewImageAsync(string documentKey, string body, Language language);
}
