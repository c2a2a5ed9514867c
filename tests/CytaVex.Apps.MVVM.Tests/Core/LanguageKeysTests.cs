using System.Text.Json;
using System.Text.RegularExpressions;

namespace CytaVex.Apps.MVVM.Tests.Core;

/// <summary>
/// Every key that the built code and markup hand the language tables by name is in both tables,
/// so no screen shows "fr:Key"; and every print label a document service names (a nature, kind or
/// status key) is in both languages' print labels, so no printed document shows a blank.
/// </summary>
public class LanguageKeysTests
{
    private const string Key = @"([A-Za-z][A-Za-z0-9_.]*)";

    private static readonly Regex[] CodeKeys =
    [
        new(@"LanguageLocalizer\.Instance\[""" + Key + @"""\]"),
        new(@"\bAppException\(""" + Key + @""""),
        new(@"\b(?:LanguageLocalizeExtension|Localize)\(""" + Key + @""""),
        // A domain error code's name is the message key its refusal shows (CytaVexDomainErrorCodes).
        new(@"\bCytaVexDomainErrorCodes\." + Key),
    ];

    private static readonly Regex MarkupKey = new(@"LanguageLocalize\s+(?:Key=)?" + Key + @"\s*[},]");

    private static readonly Regex DocumentService = new(@"\b(?:IDocumentRenderer|ICompanyDocumentService)\b");

    private static readonly Regex PrintLabel = new(@"(?:=>|Key =|\?|:|return)\s*""([a-z]+(?:_[a-z0-9]+)+)""");

    private static readonly string[] NotTheProgram =
        ["bin", "obj", ".git", "tests", "stubs", "legacy", "CytaVex.Installer.Core", "CytaVex.SetupUI"];

    [Fact]
    public void Every_key_named_in_the_built_code_and_markup_is_in_both_language_tables() => CheckFrom();

    private static void CheckFrom([System.Runtime.CompilerServices.CallerFilePath] string thisFile = "")
    {
        var root = new DirectoryInfo(Path.GetDirectoryName(thisFile)!);
        while (!File.Exists(Path.Combine(root.FullName, "CytaVex.sln"))) root = root.Parent!;
        var languages = Path.Combine(root.FullName, "CytaVex.Apps.MVVM", "src", "Assets", "Languages");
        var tables = new[] { "en", "fr" }.Select(language =>
            JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(languages, language + ".json")))!).ToList();
        // The print labels of every assembly that ships some, merged per language as the renderer reads them.
        var printLabels = new[] { "en", "fr" }.Select(language => Directory
            .EnumerateFiles(root.FullName, "labels-" + language + ".json", SearchOption.AllDirectories)
            .Where(file => !Path.GetRelativePath(root.FullName, file).Split(Path.DirectorySeparatorChar).Any(NotTheProgram.Contains))
            .SelectMany(file => JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))!.Keys)
            .ToHashSet(StringComparer.OrdinalIgnoreCase)).ToList();

        // Files a project leaves out of its build (NotYetInBuild/OutOfBuild) are not the program.
        var leftOut = Directory.EnumerateFiles(root.FullName, "*.csproj", SearchOption.AllDirectories)
            .SelectMany(project => Regex.Matches(File.ReadAllText(project), @"Remove=""([^""*]+)""")
                .Select(match => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(project)!, match.Groups[1].Value))))
            .ToHashSet();

        var missing = new SortedSet<string>();
        foreach (var file in Directory.EnumerateFiles(root.FullName, "*.*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(root.FullName, file).Split(Path.DirectorySeparatorChar);
            if (relative.Any(NotTheProgram.Contains) || leftOut.Contains(file)) continue;
            var isMarkup = file.EndsWith(".axaml");
            if (!isMarkup && !file.EndsWith(".cs")) continue;
            var text = File.ReadAllText(file);
            foreach (var pattern in isMarkup ? [MarkupKey, .. CodeKeys] : CodeKeys)
            foreach (Match match in pattern.Matches(text))
                if (tables.Any(table => !table.ContainsKey(match.Groups[1].Value)))
                    missing.Add(match.Groups[1].Value + " (" + string.Join('/', relative) + ")");
            if (!isMarkup && DocumentService.IsMatch(text))
                foreach (Match match in PrintLabel.Matches(text))
                    if (printLabels.Any(labels => !labels.Contains(match.Groups[1].Value)))
                        missing.Add("print label " + match.Groups[1].Value + " (" + string.Join('/', relative) + ")");
        }

        Assert.Empty(missing);
    }
}
