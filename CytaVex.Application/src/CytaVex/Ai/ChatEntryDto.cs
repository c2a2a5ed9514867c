namespace CytaVex.Ai
{
    /// <summary>
    /// Represents an entry in the Chat
    /// </summary>
    public sealed record ChatEntryDto
    (
        bool IsUser,
        string Text,
        string Sources
    )
    {
        /// <summary>
        /// Set only by initializer; unset it stays Guid.Empty, yet counts in equality.
        /// </summary>
        public System.Guid Id { get; init; }
        public string ActionJson { get; init; }
        public string AttachmentName { get; init; }
    }
}
