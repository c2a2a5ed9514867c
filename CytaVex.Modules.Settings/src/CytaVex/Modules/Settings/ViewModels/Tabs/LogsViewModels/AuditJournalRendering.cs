using System.Text;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.LogsViewModels
{
    /// <summary>
    /// Presentation helpers for the activity journal. Everything here operates on
    /// plain strings already read from the journal entries.
    /// </summary>
    public static class AuditJournalRendering
    {
        /// <summary>Localized label for an identifier, falling back to a humanized form.</summary>
        public static string Localized(string identifier)
        {
            // The localizer returns "language:key" when no translation exists; that is the
            // fallback signal.
            var value = LanguageLocalizer.Instance[identifier];
            return IsMissing(value, identifier) ? Humanize(identifier) : value;
        }

        private static bool IsMissing(string value, string key) =>
            value == key || value == LanguageLocalizer.Instance.Language + ":" + key;

        /// <summary>
        /// "RealEstateStatus" → "Real estate status".
        /// </summary>
        public static string Humanize(string identifier)
        {
            // Null, empty and blank input come back unchanged rather than as "—".
            if (string.IsNullOrWhiteSpace(identifier)) return identifier;

            var sb = new StringBuilder(identifier.Length + 8);
            for (var i = 0; i < identifier.Length; i++)
            {
                var c = identifier[i];
                // A space goes in only where a capital follows a non-capital, so runs like "ID" or
                // "URL" stay together: "RealEstateID" → "Real estate id".
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(identifier[i - 1]))
                {
                    sb.Append(' ');
                    sb.Append(char.ToLowerInvariant(c));
                }
                else
                {
                    sb.Append(i == 0 ? char.ToUpperInvariant(c) : c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Label for a stored property/attribute name: the translation when there is
        /// one, otherwise humanized. A trailing "Id" is dropped.
        /// </summary>
        public static string FieldLabel(string name)
        {
            var value = LanguageLocalizer.Instance[name];
            if (!IsMissing(value, name)) return value;

            // The length check keeps a bare "Id" from becoming an empty key; "OwnerId" tries
            // "Owner" for translation before humanizing.
            if (name.Length > 2 && name.EndsWith("Id"))
                return Localized(name[..^2]);

            return Humanize(name);
        }

        /// <summary>
        /// "UserAppService.CreateOrUpdateAsync" → "(update verb) · User".
        /// Verb prefixes compose with the service's noun.
        /// </summary>
        public static string ActionTitle(string serviceName, string methodName)
        {
            var noun = Localized(ServiceNoun(serviceName));
            var method = methodName.EndsWith("Async")
                ? methodName[..^5]
                : methodName;

            // Order matters: "CreateOrUpdate" must come before "Create", or "CreateOrUpdateAsync"
            // would read as a create with subject "Or update".
            foreach (var (prefix, verbKey) in new[]
            {
                ("CreateOrUpdate", "LogVerbUpdate"),
                ("Create", "LogVerbCreate"),
                ("Add", "LogVerbCreate"),
                ("Update", "LogVerbUpdate"),
                ("Edit", "LogVerbUpdate"),
                ("Set", "LogVerbUpdate"),
                ("Save", "LogVerbUpdate"),
                ("Apply", "LogVerbUpdate"),
                ("Delete", "LogVerbDelete"),
                ("Remove", "LogVerbDelete"),
            })
            {
                // The first matching prefix wins; a method matching none falls through to the noun
                // plus the humanized method name.
                if (!method.StartsWith(prefix)) continue;

                var verb = LanguageLocalizer.Instance[verbKey];
                var rest = method[prefix.Length..];
                var head = verb + " · " + noun;
                if (rest.Length == 0) return head;

                var subject = Localized(rest);
                // The trailing subject is dropped when it just repeats the service noun, e.g.
                // "RealEstateAppService.UpdateRealEstateAsync" gives only "(update verb) · Real
                // estate".
                var restNoun = ServiceNoun(serviceName);
                return subject == noun
                       || rest == restNoun
                       || restNoun.StartsWith(rest)
                       || rest.StartsWith(restNoun)
                    ? head
                    : head + " — " + subject;
            }

            return noun + " — " + Humanize(method);
        }

        /// <summary>"IUserAppService" → "User", "RealEstateAppService" → "RealEstate".</summary>
        public static string ServiceNoun(string serviceName)
        {
            var name = serviceName;
            // A leading "I" is stripped only when followed by a capital, so "IUserAppService" →
            // "User" but "InvoiceService" stays "Invoice".
            if (name.Length > 1 && name[0] == 'I' && char.IsUpper(name[1]))
                name = name[1..];
            // "AppService" is tested first because any name ending in it also ends in "Service".
            if (name.EndsWith("AppService")) name = name[..^"AppService".Length];
            else if (name.EndsWith("Service")) name = name[..^"Service".Length];
            return name;
        }

        /// <summary>
        /// Turns a raw stored value into something a user can read: true/false,
        /// stripped midnight times, and "—" for empty values. Bare GUIDs are shown
        /// as a replaced value.
        /// </summary>
        public static string RenderValue(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return "—";

            if (raw == "True") return LanguageLocalizer.Instance["Yes"];
            if (raw == "False") return LanguageLocalizer.Instance["No"];

            // Any value that parses as a GUID is hidden behind one localized word instead of
            // showing the raw key.
            if (Guid.TryParse(raw, out _))
                return LanguageLocalizer.Instance["LogValueReplaced"];

            // A trailing midnight time is dropped.
            if (raw.EndsWith(" 00:00:00"))
                return raw[..^9];

            return raw;
        }

        /// <summary>"Status : Active → InvestigationProgress".</summary>
        public static string ChangeLine(string field, string from, string to)
            => FieldLabel(field) + " : " + RenderValue(from) + " → " + RenderValue(to);
    }
}
