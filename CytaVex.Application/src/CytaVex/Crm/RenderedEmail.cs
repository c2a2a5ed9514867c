/*
 * Holds a subject and body with a list of unresolved strings; HasUnresolved is true when that list
 * is not empty.
 */
namespace CytaVex.Crm;

public sealed record RenderedEmail(string Subject, string Body, IReadOnlyList<string> Unresolved)
{
    public bool HasUnresolved => Unresolved.Count > 0;
}
