/*
 * Renders the French rent-receipt template to an image through the same preview path the template
 * editor uses, over the shared AreasB database fixture. It then checks the signature at the start
 * of the written file.
 */
using CytaVex.Enums;
using CytaVex.Print.Documents;
using Microsoft.Extensions.DependencyInjection;
using CytaVex.Application.AreasB.Tests.Database;

namespace CytaVex.Application.AreasA.Tests.Database;

/// <summary>A business document's template drawn by the headless browser, as the template editor previews it.</summary>
public class PrintJobTests(AreasBDatabase database) : IClassFixture<AreasBDatabase>
{
    [Fact]
    public async Task A_rent_receipt_template_is_drawn_to_a_picture_by_the_browser()
    {
        using var scope = database.Services.CreateScope();
        var templates = scope.ServiceProvider.GetRequiredService<IDocumentTemplateService>();
        // Fails early with a hint when the headless browser behind IDocumentPdf cannot be found,
        // rather than failing later inside the preview.
        Assert.True(scope.ServiceProvider.GetRequiredService<IDocumentPdf>().IsAvailable, "chromium is on the PATH (README)");
        var editor = await templates.GetAsync(DocumentKeys.RentReceipt, Language.French);

        var picture = await templates.PreviewImageAsync(DocumentKeys.RentReceipt, editor.Body, Language.French);

        Assert.NotNull(picture);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(picture).Take(4).ToArray());
    }
}
