using CytaVex.Domain;
using CytaVex.Enums;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace CytaVex.Print.Documents;

/// <summary>
/// Les documents propres à l'entreprise, rattachés chacun à un sujet.
/// </summary>
public interface ICompanyDocumentService
{
    /// <summary>
    /// Every company document, whatever its subject.
    /// </summary>
    Task<IReadOnlyList<CompanyDocumentRow>> GetAllAsync();

    /// <summary>Les sujets, dans la langue d'affichage demandée.</summary>
    IReadOnlyList<DocumentSubjectRow> Subjects(Language language);

    Task<IReadOnlyList<CompanyDocumentRow>> ForSubjectAsync(string subjectKey);

    /// <summary>
    /// The module that a subject belongs to.
    /// </summary>
    string ModuleOf(string subjectKey);

    /// <summary>
    /// Creates a document under the given subject and returns a string for it.
    /// </summary>
    Task<string> CreateAsync(string name, string subjectKey);

    Task SaveAsync(string key, string body, string blocks);

    Task SavePageAsync(string key, string page);

    Task DeleteAsync(string key);

    Task<CompanyDocument> FindAsync(string key);

    /// <summary>
    /// The definition that governs how the document is laid out and rendered.
    /// </summary>
    Task<DocumentDefinition> DefinitionAsync(string key);

    /// <summary>
    /// Renders the document with the given model and language, then opens it.
    /// </summary>
    Task OpenAsync(string key, object model, Language language, string fileName);
}
