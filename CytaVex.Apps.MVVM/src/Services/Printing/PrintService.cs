/*
 * Turns a Word template into an opened PDF. ReplacePlaceholders has IPrintModelBuilder build a
 * model, copies the template asset for the template type into Documents\CytaVexDocuments, and
 * swaps each "@PropertyName" in its paragraphs for that property's value. Print then renders the
 * filled .docx to a PDF in the same folder with Syncfusion DocIO and opens it through the shell.
 * Both files carry fixed names per template type, so each print overwrites the previous one. Print
 * reports any failure as false instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Abp.Dependency;
using cytaVex.apps.MVVM.Helpers;
using cytaVex.Print;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIORenderer;
using Syncfusion.Licensing;
using Syncfusion.Pdf;
using Avalonia.Platform;

namespace cytaVex.apps.MVVM.Services.Printing;

public class PrintService : IPrintService, ISingletonDependency
{
    private const string AssetPath = "avares://cytaVex.apps.MVVM/Assets/Documents/";

    private readonly IPrintModelBuilder _printModelBuilder;

    public PrintService(IPrintModelBuilder printModelBuilder)
    {
        _printModelBuilder = printModelBuilder;
    }

    public async Task<bool> Print(PrintTemplateType type,  ModuleType module, object CurrentProject, object CompanyObject )
    {
        // A failure to register the licence is ignored and printing goes on.
        try
        {
            // If the Syncfusion Essentials Studio license key is changed from the previous version, then delete the "AppData\Local\Syncfusion\Licensing" folder.
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
        }
        catch (Exception)
        {
        }

        try
        {
            // The placeholders are filled and saved before this stream opens the returned .docx
            // path.
            using (FileStream inputStream = new FileStream(await ReplacePlaceholders(type, module, CurrentProject, CompanyObject),
                       FileMode.Open, FileAccess.Read))
            {
                using WordDocument wordDocument = new WordDocument(inputStream, FormatType.Docx);
                
                using DocIORenderer render = new DocIORenderer();

                using PdfDocument pdfDoc = render.ConvertToPDF(wordDocument);

                using FileStream outputStream = new FileStream(OutputPath() + @$"\{type.ToString()}.pdf", FileMode.Create, FileAccess.ReadWrite);

                // FileMode.Create overwrites an earlier PDF of the same template type.
                pdfDoc.Save(outputStream);
            }

            // Open pdf
            OpenPdf(OutputPath() + @$"\{type.ToString()}.pdf");

        }
        catch (Exception ex)
        {
            // Any failure in building, copying, filling, rendering or saving ends here; the caller
            // sees only false.
            return false;
        }

        return true;
    }

    private async Task<string> ReplacePlaceholders(PrintTemplateType type, ModuleType module, object currentObject, object companyObject)
    {
        var printModel = await _printModelBuilder.Build(module, currentObject, companyObject);

        // Resolve path to the avalonia asset
        try
        {
            var language = GetCurrentUserLanguage();
            // The template's file name is the type's enum description, looked up under the
            // language folder; with the fixed "fr" that is Assets/Documents/fr/<description>.
            var assetUri = new Uri(AssetPath + $"{language}/" + (type.GetEnumDescription()));

            await using (var assetStream = AssetLoader.Open(assetUri))
            {
                var tempTemplatePath = Path.Combine(Path.GetTempPath(), type.GetEnumDescription());

                await using (var tempFileStream =
                             File.Create(tempTemplatePath))
                {
                    await assetStream.CopyToAsync(tempFileStream);
                }

                // The asset goes to a temp file first, then over any earlier copy in the output
                // folder; the asset itself is never edited.
                File.Copy(tempTemplatePath, OutputPath() + @$"\{type.GetEnumDescription()}", true);
            }
        }
        catch (Exception e)
        {
            // Rethrown, so Print's catch turns it into false.
            throw;
        }
        
        using (WordprocessingDocument doc = WordprocessingDocument.Open(OutputPath() + @$"\{type.GetEnumDescription()}", true))
        {
            var paragraphs = doc.MainDocumentPart!.Document.Body.Descendants<Paragraph>();

            var printModelProps = printModel.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var paragraph in paragraphs)
            {
                // Word may split one placeholder across several runs, so the paragraph's Text
                // elements are joined before matching.
                var paraTexts = paragraph.Descendants<Text>().ToList();

                if (paraTexts.Any())
                {

                    string fullText = string.Concat(paraTexts.Select(tr => tr.Text));

                    foreach (var prop in printModelProps)
                    {
                        string propertyPlaceholder = "@" + prop.Name;
                        // A null property value replaces its placeholder with an empty string.
                        string propertyValue = prop.GetValue(printModel)?.ToString() ?? string.Empty;

                        if (fullText.Contains(propertyPlaceholder))
                        {
                            fullText = fullText.Replace(propertyPlaceholder, propertyValue);
                        }
                    }

                    // The joined text goes into the first Text element and the others are emptied,
                    // so the whole paragraph then carries the first run's formatting.
                    paraTexts[0].Text = fullText;
                    for (int i = 1; i < paraTexts.Count; i++)
                    {
                        paraTexts[i].Text = string.Empty;
                    }
                }
            }

            doc.MainDocumentPart!.Document.Save();
        }
        return OutputPath() + @$"\{type.GetEnumDescription()}";
    }
    
    private void OpenPdf(string filePath)
    {
        if (!File.Exists(filePath))
            return;

        try
        {
            // UseShellExecute hands the file to the system's default PDF application; a failure to
            // start it is ignored.
            Process.Start(new ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
        }
    }
    
    private string GetCurrentUserLanguage()
    {
        return "fr";
    }

    private string OutputPath()
    {
        // Created on first use; every call re-checks that the folder exists.
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CytaVexDocuments");

        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);

        return path;
    }
}
