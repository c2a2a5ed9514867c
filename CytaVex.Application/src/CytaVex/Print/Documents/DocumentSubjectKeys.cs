namespace CytaVex.Print.Documents;

/// <summary>Clés du sujet auquel un document se rattache.</summary>
public static class DocumentSubjectKeys
{
    /// <summary>
    /// Subject keys name what a document is attached to; ICompanyLetterService has one opening
    /// method per kind of subject.
    /// </summary>
    public const string Client = "client";
    public const string Lease = "lease";
    public const string Unit = "unit";
    public const string Project = "project";
}
