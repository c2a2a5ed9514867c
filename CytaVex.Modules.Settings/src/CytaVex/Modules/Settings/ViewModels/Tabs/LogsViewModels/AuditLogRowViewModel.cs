/*
 * Builds one display row from an audit-log DTO, computing all of its text once in the constructor.
 * Rows whose ServiceName is "EntityChange" are entity changes. For these, the kind comes from
 * ChangeKind, the title comes from the entity name, and the JSON field diff is turned into lines
 * through AuditJournalRendering. Every other row is a service-call action, titled from its service
 * and method pair.
 */
using System.Text.Json;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Repositories.Authentication.Dto;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.LogsViewModels
{
    public sealed class AuditLogRowViewModel
    {
        public AuditLogRowViewModel(GetAuditLogDto dto)
        {
            // "EntityChange" is the marker value that separates entity changes from service calls,
            // and everything below branches on it.
            IsEntityChange = dto.ServiceName == "EntityChange";

            TimeText = dto.Time.ToString("dd/MM/yyyy HH:mm");
            // A blank user name falls back to the id, for example user 42 becomes "#42".
            UserText = string.IsNullOrWhiteSpace(dto.UserName)
                ? $"#{dto.UserId}"
                : dto.UserName;
            // The way the act came in (e.g. the assistant); none for the user's own acts.
            OriginText = string.IsNullOrEmpty(dto.Origin) ? string.Empty : LanguageLocalizer.Instance["AuditOrigin_" + dto.Origin];

            // Any ChangeKind other than "Created" or "Deleted", including null, counts as Updated.
            Kind = IsEntityChange
                ? dto.ChangeKind switch
                {
                    "Created" => AuditRowKind.Created,
                    "Deleted" => AuditRowKind.Deleted,
                    _ => AuditRowKind.Updated,
                }
                : AuditRowKind.Action;

            TypeText = LanguageLocalizer.Instance[Kind switch
            {
                AuditRowKind.Created => "LogKindCreated",
                AuditRowKind.Updated => "LogKindUpdated",
                AuditRowKind.Deleted => "LogKindDeleted",
                _ => "LogTypeActions",
            }];

            if (IsEntityChange)
            {
                // The entity that changed and its field diff.
                Title = AuditJournalRendering.Localized(dto.EntityName ?? dto.Name);
                // A missing entity id gives an empty subtitle rather than null.
                Subtitle = dto.EntityId ?? "";
                ChangeLines = ParseChanges(dto.ChangesJson);
            }
            else
            {
                // "What was done": the recorded service/method pair, humanized.
                Title = AuditJournalRendering.ActionTitle(dto.ServiceName, dto.Name);
                // The subtitle keeps the raw "Service.Method" pair beside the humanized title.
                Subtitle = dto.ServiceName + "." + dto.Name;
                ChangeLines = Array.Empty<string>();
            }
        }

        public string Title { get; }
        public string Subtitle { get; }
        public string TimeText { get; }
        public string UserText { get; }
        public string TypeText { get; }
        public string OriginText { get; }

        public bool IsEntityChange { get; }
        public AuditRowKind Kind { get; }

        public bool IsCreated => Kind == AuditRowKind.Created;
        public bool IsUpdated => Kind == AuditRowKind.Updated;
        public bool IsDeleted => Kind == AuditRowKind.Deleted;
        public bool IsAction => Kind == AuditRowKind.Action;

        /// <summary>One mark per kind.</summary>
        public string KindGlyph => Kind switch
        {
            AuditRowKind.Created => "＋",
            AuditRowKind.Updated => "✎",
            AuditRowKind.Deleted => "×",
            _ => "▸",
        };

        /// <summary>Pre-rendered "Field : from → to" lines. Empty for service-call rows.</summary>
        public IReadOnlyList<string> ChangeLines { get; }

        /// <summary>
        /// This is false for action rows and for entity changes whose diff is empty or blank.
        /// </summary>
        public bool HasChanges => ChangeLines.Count > 0;

        /// <summary>
        /// The expected shape is an object keyed by field name, each value holding "from" and "to".
        /// For example, {"Status":{"from":"Active","to":"Closed"}} yields a line such as "Status :
        /// Active → Closed".
        /// </summary>
        private static IReadOnlyList<string> ParseChanges(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return Array.Empty<string>();

            try
            {
                using var doc = JsonDocument.Parse(json);
                var lines = new List<string>();
                // EnumerateObject and TryGetProperty throw when the root or a field value is not a
                // JSON object, and the catch below handles that.
                foreach (var prop in doc.RootElement.EnumerateObject())
                {
                    // A missing "from" or "to" becomes an empty string, which RenderValue shows as
                    // "—".
                    var from = prop.Value.TryGetProperty("from", out var f) ? f.ToString() : "";
                    var to = prop.Value.TryGetProperty("to", out var t) ? t.ToString() : "";
                    lines.Add(AuditJournalRendering.ChangeLine(prop.Name, from, to));
                }
                return lines;
            }
            catch (Exception)
            {
                // Malformed JSON or an unexpected shape yields a single line holding the raw JSON
                // text.
                return new List<string> { json };
            }
        }
    }
}
