/*
 * Builds the assistant tools of the SAV module, here a single tool listing open reserves. Each run
 * calls the service factories, reads the program and severity arguments under several possible
 * keys, and resolves a program name to one project id. It then queries reserves through the
 * reserve service and keeps only the open ones. It returns one linked line per reserve plus a
 * total line, or a request for precision when the name matches no program or several.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CytaVex.Clients.Dtos;
using CytaVex.Modularity;
using CytaVex.Projects;
using CytaVex.Sav;

namespace CytaVex.Modules.Sav;

/// <summary>Outils d'assistant du module SAV.</summary>
public static class SavAiTools
{
    /// <summary>Droit de consultation des réserves.</summary>
    public const string Permission = "Permissions.Sav.Reserves.View";

    /// <summary>Construit les outils d'assistant des réserves.</summary>
    public static IEnumerable<IAiTool> Build(Func<IReserveAppService> reserves, Func<IProjectAppService> projects)
    {
        yield return new DelegateAiTool(
            name: "reserves_ouvertes",
            description:
            "Les réserves SAV encore ouvertes (ouvertes ou planifiées) d'un programme : numéro, lot, gravité, ancienneté, désordre. Paramètres : programme (son nom, optionnel — sans lui, tous les programmes) et gravite (urgente, majeure ou mineure, optionnel).",
            runningLabel: "Je consulte les réserves ouvertes",
            requiredPermission: Permission,
            run: async (arguments, _) =>
            {
                // "parametres" is the last fallback, so a single free argument can carry the
                // program name when "programme" and "projet" are absent.
                var wanted = Argument(arguments, "programme", "projet", "parametres");
                var severity = Severity(Argument(arguments, "gravite", "gravité", "parametres"));

                Guid? projectId = null;
                var scope = "tous les programmes";

                if (!string.IsNullOrWhiteSpace(wanted))
                {
                    // Matching is a case-insensitive substring test, and a null name counts as
                    // empty, so it never matches a non-blank request.
                    var matching = (await projects().GetShortProjectListAsync())
                        .Where(project => (project.Name ?? string.Empty).Contains(wanted, StringComparison.OrdinalIgnoreCase))
                        .ToList();

                    if (matching.Count == 0)
                        return AiToolResult.NeedsPrecision($"Aucun programme ne s'appelle « {wanted} ».");
                    // An exact name wins. Otherwise any overlap is ambiguous, e.g. "Les" matches both
                    // "Les Pins" and "Les Pins II", so the user is asked to choose.
                    var exact = matching.Where(project => string.Equals(project.Name, wanted, StringComparison.OrdinalIgnoreCase)).ToList();
                    // A single exact, case-insensitive match narrows the list. Two projects with
                    // the same exact name leave every match in place, so the user is asked to
                    // choose.
                    if (exact.Count == 1)
                        matching = exact;
                    if (matching.Count > 1)
                        return AiToolResult.NeedsPrecision("Lequel ? " + string.Join(", ", matching.Select(static project => project.Name)));

                    // Reached only with exactly one match.
                    projectId = matching[0].Id;
                    scope = $"programme {matching[0].Name}";
                }

                // With no program named, projectId stays null and the scope text reports all
                // programmes.
                List<ReserveDto> found = await reserves().GetAsync(new ReserveFilterDto
                {
                    ProjectId = projectId,
                    Severity = severity
                });
                // The filter carries no open state, so only reserves with IsOpen are kept here.
                var open = found.Where(static r => r.IsOpen).ToList();

                var qualifier = !severity.HasValue
                    ? "réserves ouvertes"
                    : severity.Value switch
                    {
                        ReserveSeverity.Urgent => "réserves urgentes ouvertes",
                        ReserveSeverity.Major => "réserves majeures ouvertes",
                        ReserveSeverity.Minor => "réserves mineures ouvertes",
                        _ => "réserves ouvertes"
                    };
                // An empty list still gives a normal result with one line naming the scope, not a
                // request for precision.
                if (open.Count == 0)
                    return new AiToolResult(new[] { $"aucune {qualifier.Replace("réserves", "réserve")} — {scope}" }, false, $"{qualifier}, {scope}");

                // Each line starts with a [[reserve:id|number]] token whose type text equals the
                // entity type declared by ReserveUiProvider.
                var lines = open.Select(static r => $"[[reserve:{r.Id}|{r.Number}]] — {r.PropertyLabel} — " +
                                                     SeverityWord(r.Severity) + (r.IsOverdue ? " (hors délai)" : "") +
                                                     $" — {r.AgeDays} j — {r.Description}" +
                                                     (r.PlannedDate is { } date
                                                         ? $" — prévue le {date:dd/MM/yyyy}"
                                                         : " — non planifiée")).ToList();

                // The total counts all open reserves, and the overdue ones among them.
                lines.Add($"total : {open.Count}, dont {open.Count(static r => r.IsOverdue)} hors délai");

                return new AiToolResult(lines, false, $"{qualifier}, {scope} ({open.Count})");
            });
    }

    /// <summary>Valeur d'un argument selon ses noms possibles.</summary>
    private static string? Argument(IReadOnlyDictionary<string, string> arguments, params string[] keys)
    {
        // Keys are tried in order; the first non-blank value wins and is returned trimmed.
        foreach (var key in keys)
            if (arguments.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value))
                return value.Trim();

        return null;
    }

    /// <summary>Gravité, si nommée.</summary>
    public static ReserveSeverity? Severity(string? text)
    {
        // Blank or unrecognised text gives null, which leaves the severity filter unset.
        if (string.IsNullOrWhiteSpace(text)) return null;
        // The checks are substring tests in this order, so "urgentes" gives Urgent and "majeures"
        // gives Major.
        var lower = text!.ToLowerInvariant();
        if (lower.Contains("urgent")) return ReserveSeverity.Urgent;
        if (lower.Contains("majeur")) return ReserveSeverity.Major;
        if (lower.Contains("mineur")) return ReserveSeverity.Minor;
        return null;
    }

    /// <summary>
    /// Any severity other than Urgent and Major is written "mineure".
    /// </summary>
    private static string SeverityWord(ReserveSeverity severity)
        => severity switch
        {
            ReserveSeverity.Urgent => "urgente",
            ReserveSeverity.Major => "majeure",
            _ => "mineure"
        };
}
