/*
 * Adds a legal reminder section, with an L612-12 heading and two paragraphs, to the HTML-like
 * Content of rows in asset.FormalNoticeTemplates, placing it directly after the invoice number and
 * date header line. Up and Down each run a single raw SQL UPDATE and match on literal text rather
 * than template ids. Up inserts the section, and Down removes it using the same literal text.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations;

/// <summary>Ajoute la mention impérative de relance Code Conso L612-12 aux deux modèles de mise en demeure.</summary>
[DbContext(typeof(PlatformDbContext))]
[Migration("20260822003922_FormalNoticeMentions")]
public partial class FormalNoticeMentions : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // REPLACE puts the section after the header anchor, and it leaves Content unchanged when
        // the anchor is absent. The WHERE clause skips rows that already contain the heading, so
        // running this again does not add a second copy. Every other row still gets a null
        // CreatedBy or CreatedAt filled in. In this verbatim C# string, "" becomes a double quote,
        // '' is SQL's escaped apostrophe, and the literal's line breaks become part of the matched
        // text.
        migrationBuilder.Sql(
            @"
UPDATE asset.FormalNoticeTemplates
SET Content = REPLACE(Content,
 '{%#block body%}{%tagfield name=""InvoiceNumber"" placeholder=""N° facture""%} — {%datefield name=""InvoiceDate"" placeholder=""Date""%}',
 '{%#block body%}{%tagfield name=""InvoiceNumber"" placeholder=""N° facture""%} — {%datefield name=""InvoiceDate"" placeholder=""Date""%}

<h2>Mention légale de relance (Code conso. L612-12)</h2>
<p><strong>En l''absence de règlement intégral dans les quinze jours suivant la TROISIÈME relance, le professionnel peut obtenir de plein droit, par voie judiciaire, l''établissement d''un titre exécutoire par le juge, sans l''accord du débiteur, une injonction de payer ou un référé condamnation obtenu auprès du président du tribunal de commerce.</strong></p>
<p>Les relances 1, 2 et 3 doivent être envoyées avant l''expiration d''un délai de 28 jours après la date d''exigibilité de la créance : la mention ni date ni horodatage numérique ne sera pas effective et ne permet pas de contourner cette exigence.</p>'),
CreatedBy = COALESCE(CreatedBy, N'migration'),
CreatedAt = COALESCE(CreatedAt, SYSUTCDATETIME())
WHERE Content NOT LIKE '%Mention légale de relance (Code conso. L612-12)%';
");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The inner REPLACE turns the header plus section back into the bare header. The outer
        // REPLACE then deletes any remaining copy of the section, starting at its leading blank
        // lines. Only rows containing the heading are touched, and CreatedBy and CreatedAt keep
        // the values Up gave them.
        migrationBuilder.Sql(
            @"
UPDATE asset.FormalNoticeTemplates
SET Content = REPLACE(
 REPLACE(Content,
 '{%#block body%}{%tagfield name=""InvoiceNumber"" placeholder=""N° facture""%} — {%datefield name=""InvoiceDate"" placeholder=""Date""%}

<h2>Mention légale de relance (Code conso. L612-12)</h2>
<p><strong>En l''absence de règlement intégral dans les quinze jours suivant la TROISIÈME relance, le professionnel peut obtenir de plein droit, par voie judiciaire, l''établissement d''un titre exécutoire par le juge, sans l''accord du débiteur, une injonction de payer ou un référé condamnation obtenu auprès du président du tribunal de commerce.</strong></p>
<p>Les relances 1, 2 et 3 doivent être envoyées avant l''expiration d''un délai de 28 jours après la date d''exigibilité de la créance : la mention ni date ni horodatage numérique ne sera pas effective et ne permet pas de contourner cette exigence.</p>',
 '{%#block body%}{%tagfield name=""InvoiceNumber"" placeholder=""N° facture""%} — {%datefield name=""InvoiceDate"" placeholder=""Date""%}'),
 '

<h2>Mention légale de relance (Code conso. L612-12)</h2>
<p><strong>En l''absence de règlement intégral dans les quinze jours suivant la TROISIÈME relance, le professionnel peut obtenir de plein droit, par voie judiciaire, l''établissement d''un titre exécutoire par le juge, sans l''accord du débiteur, une injonction de payer ou un référé condamnation obtenu auprès du président du tribunal de commerce.</strong></p>
<p>Les relances 1, 2 et 3 doivent être envoyées avant l''expiration d''un délai de 28 jours après la date d''exigibilité de la créance : la mention ni date ni horodatage numérique ne sera pas effective et ne permet pas de contourner cette exigence.</p>',
 '')
WHERE Content LIKE '%Mention légale de relance (Code conso. L612-12)%';
");
    }
}
