/*
 * Immutable record for one template row, where IsOwn defaults to false and Module to an empty
 * string.
 */
using Fluid;
using Fluid.Ast;
using Microsoft.Extensions.FileProviders;

namespace CytaVex.Print.Documents;

public sealed record DocumentTemplateRow(string Key, string Name, bool IsCustomised,
    DateTime? ChangedOn, bool IsOwn = false)
{
    public string Module { get; init; } = string.Empty;
}
