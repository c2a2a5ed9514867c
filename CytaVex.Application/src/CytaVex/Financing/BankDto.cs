/*
 * Carries a bank's fields and its document templates as settable properties, with no behaviour of
 * its own.
 */
namespace CytaVex.Financing;

public sealed class BankDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? ShortName { get; set; }
    public bool IsActive { get; set; }
    public List<BankDocumentTemplateDto> DocumentTemplates { get; set; } = [];
}
