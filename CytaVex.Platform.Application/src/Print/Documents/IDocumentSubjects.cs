/*
 * Lists every document subject and finds one by its string key.
 */
namespace CytaVex.Print.Documents;

public interface IDocumentSubjects
{
    IReadOnlyCollection<DocumentSubject> All { get; }

    DocumentSubject Find(string key);
}
