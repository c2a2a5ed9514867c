#region <<using directives>> // <<editor-fold>>

using System;
#endregion // <<using directives>>

namespace CytaVex.Ai
{
    /// <summary>
    /// Represents a chat session summary
    /// </summary>
    public sealed record ChatSessionDto
    (
        Guid Id,
        string Title,
        DateTime MomentUtc
    );
}
