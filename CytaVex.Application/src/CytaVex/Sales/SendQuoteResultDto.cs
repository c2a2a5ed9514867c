namespace CytaVex.Sales;

/// <summary>Outcome of emailing a proposal to its client.</summary>
public sealed class SendQuoteResultDto
{
    /// <summary>
    /// True when the message was sent; false otherwise, and the caller should
    /// fall back to letting the user send the PDF manually from their mail client.
    /// </summary>
    public bool Sent { get; set; }
}
