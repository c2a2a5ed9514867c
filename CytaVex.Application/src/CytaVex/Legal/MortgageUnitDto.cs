/*
 * Same shape as the credit option type: a Guid identifier plus a label that defaults to empty.
 */
using System;

namespace CytaVex.Legal;


public sealed class MortgageUnitDto
{
    public Guid Id { get; set; }
    public string Label { get; set; } = string.Empty;
}
