/*
 * Exposes two agenda tools to the AI assistant: one lists a day's appointments, and the other
 * proposes a new appointment without creating it until the user confirms. Both tools take a
 * factory for the agenda service rather than an instance, and call it only when they run. The
 * proposal tool parses a single free-text argument with ParseRendezVous. It returns a pending
 * action whose delegate performs the actual creation.
 */
using CytaVex.Agendas;
using CytaVex.Agendas.Dtos;
using CytaVex.Apps.MVVM.Services.Ai;
using CytaVex.Modularity;

namespace CytaVex.Modules.Agenda;

public static class AgendaAiTools
{
    public static IEnumerable<IAiTool> Build(Func<IAgendaAppService> agendas)
    {
        yield return new DelegateAiTool("agenda_du_jour", "Les rendez-vous d'une journée. Paramètre facultatif : date (jj/mm/aaaa), aujourd'hui par défaut.",
            "Je consulte l'agenda de la journée", "Permissions.Agendas.Agendas",
            async (arguments, _) =>
            {
                var day = DateTime.Today;
                // An absent or blank date falls back to today, but a date that is present and
                // fails to parse (current culture) asks the user instead of guessing.
                if (arguments.TryGetValue("date", out var d) && !string.IsNullOrWhiteSpace(d) && !DateTime.TryParse(d, out day))
                    return AiToolResult.NeedsPrecision("Quelle date ? (jj/mm/aaaa)");
                // The query covers midnight of that day up to the next midnight, and entries are
                // sorted by start time; CarrierLink returns null for entries with no carrier, so
                // the plain description is used then.
                var items = (await agendas().GetAgendasByDateRange(day.Date, day.Date.AddDays(1))).OrderBy(e => e.BeginTime)
                    .Select(e => $"{e.BeginTime:HH:mm} — {CarrierLink(e) ?? e.Description}").ToList();
                return new AiToolResult(items, false, $"agenda du {day:dd/MM/yyyy}");
            });
        yield return new DelegateAiTool("proposer_rendez_vous",
            "PROPOSE un rendez-vous à l'agenda — rien n'est créé sans la confirmation de l'utilisateur. Paramètres : la date (jj/mm/aaaa, « demain », « aujourd'hui »), l'heure (14h ou 14:30) et l'objet.",
            "Je prépare le rendez-vous", "Permissions.Agendas.Agendas",
            (arguments, _) =>
            {
                // The whole request arrives as free text under the single "parametres" key; a
                // missing key passes null, which ParseRendezVous rejects.
                var parsed = ParseRendezVous(arguments.TryGetValue("parametres", out var args) ? args : null);
                // Proceeds only when parsing returned a tuple whose start and title are both
                // non-null; otherwise asks for the missing details.
                if (parsed is not ({ } begin, { } title))
                    return Task.FromResult(AiToolResult.NeedsPrecision("Quand, et pour quoi ? (date, heure, objet)"));
                var summary = $"Rendez-vous « {title} » le {begin:dd/MM/yyyy} à {begin:HH:mm}";
                return Task.FromResult(new AiToolResult([$"{summary} — en attente de votre confirmation."],
                    false, "proposition de rendez-vous, rien n'est créé sans confirmation")
                {
                    Action = new AiPendingAction(summary, AiActionTarget.Completes("CRM › Agenda"), async () =>
                    {
                        // The service is resolved only when the user confirms, not when the
                        // proposal is built.
                        var service = agendas();
                        await service.CreateAsync(new AgendaDto
                        {
                            Id = Guid.NewGuid(),
                            BeginTime = begin,
                            EndTime = begin.AddHours(1),
                            Description = title,
                            AgendaType = CytaVex.Agenda.AgendaType.RendezVous
                        });
                        return $"Rendez-vous créé : {title}, le {begin:dd/MM/yyyy} à {begin:HH:mm}.";
                    })
                    {
                        Transmitted =
                        [
                            new AiActionField("Objet", title),
                            new AiActionField("Date", begin.ToString("dd/MM/yyyy")),
                            new AiActionField("Heure", begin.ToString("HH:mm"))
                        ]
                    }
                });
            });
    }

    /// <summary>
    /// The link label adds " — " and the carrier name after the description only when a name is
    /// present.
    /// </summary>
    private static string? CarrierLink(AgendaDto agenda) =>
        agenda.EffectiveCarrier is { } carrier
            ? AiCarrierLink.For(carrier, string.IsNullOrWhiteSpace(agenda.CarrierName) ? agenda.Description : $"{agenda.Description} — {agenda.CarrierName}")
            : null;

    /// <summary>Comprend « demain 14h rdv client » : date relative, heure, objet restant.</summary>
    public static (DateTime Begin, string Title)? ParseRendezVous(string? text)
    {
        // Blank input gives null, which the caller turns into a request for precision.
        if (string.IsNullOrWhiteSpace(text)) return null;
        DateTime? date = null;
        TimeSpan? time = null;
        var words = new List<string>();
        // Splitting on null separators splits on any whitespace, and empty entries are dropped.
        foreach (var part in text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))
        {
            // Stripping trailing and leading punctuation lets "14h," or "demain." still be
            // recognised.
            var token = part.Trim(',', '.', ';', ':', '!', '?');
            var normalized = token.ToLowerInvariant();
            // Only the first date-like token sets the date; later ones fall through to the time
            // test or to the title words.
            if (date is null && normalized == "demain") date = DateTime.Today.AddDays(1);
            else if (date is null && (normalized == "aujourd'hui" || normalized == "aujourdhui")) date = DateTime.Today;
            else if (date is null && DateTime.TryParseExact(token, ["dd/MM/yyyy", "d/M/yyyy", "dd/MM"], null, System.Globalization.DateTimeStyles.None, out var d)) date = d;
            else if (time is null &&
                     TimeSpan.TryParseExact(normalized.Replace('h', ':').TrimEnd(':'), ["h\\:m", "%h"], null, out var t) &&
                     t < TimeSpan.FromHours(24))
                time = t;
            else words.Add(token);
        }
        // Date, time and at least one remaining word are all required; "demain 14h rdv client"
        // yields tomorrow at 14:00 titled "rdv client".
        if (date is null || time is null || words.Count == 0) return null;
        return (date.Value.Date + time.Value, string.Join(' ', words));
    }
}
