/*
 * Pairs a Guid identifier with a label that starts as an empty string, not null.
 */
using System;

namespace CytaVex.Legal;


public sealed class MortgageCreditOptionDto
{
    public Guid Id { get; set; }
    public string Label { get; set; } = string.Empty;
}
