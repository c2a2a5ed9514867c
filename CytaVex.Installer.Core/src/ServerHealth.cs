using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CytaVex.Installer.Core
{
    /// <summary>
    /// Health verdicts, detail texts and alerts for the three managed tools.
    /// </summary>
    public static class ServerHealth
    {
        /// <summary>Models the install must leave loaded.</summary>
        public static readonly string[] ExpectedModels = { "qwen3:8b", "qwen2.5vl:7b", "bge-m3" };

        /// <summary>
        /// SQL Server: a running service with no SELECT 1 answer is Down — the status page is for
        /// finding out the database is unreachable, and unreachable means unusable.
        /// </summary>
        public static ToolHealth SqlHealth(ServiceState service, bool queryAnswered) =>
            queryAnswered ? ToolHealth.Ok : ToolHealth.Down;

        public static string SqlDetail(ServiceState service, bool queryAnswered)
        {
            // An answering query wins over any service state, so a stopped-looking service that
            // still answers reads as responding.
            if (queryAnswered) return Loc.T("HealthResponds");
            switch (service)
            {
                // Running but silent usually points at the connection, not the service, hence its
                // own text.
                case ServiceState.Running: return Loc.T("HealthSqlRunningNoAnswer");
                case ServiceState.Stopped: return Loc.T("HealthSqlStopped");
                // Unknown falls here, as does any state added to ServiceState later.
                default: return Loc.T("HealthSqlUnreachable");
            }
        }

        /// <summary>
        /// The realtime bridge: an answering health endpoint is Ok; anything else is Degraded, not
        /// Down — the application falls back to polling and keeps working.
        /// </summary>
        public static ToolHealth RealtimeHealth(ServiceState service, bool answered) =>
            answered ? ToolHealth.Ok : ToolHealth.Degraded;

        public static string RealtimeDetail(ServiceState service, bool answered)
        {
            // Same order as SqlDetail: the answer decides first, the service state only explains a
            // failure.
            if (answered) return Loc.T("HealthResponds");
            switch (service)
            {
                case ServiceState.Running: return Loc.T("HealthRealtimeRunningNoAnswer");
                case ServiceState.Stopped: return Loc.T("HealthRealtimeStopped");
                default: return Loc.T("HealthRealtimeUnreachable");
            }
        }

        /// <summary>
        /// The AI stack: Ollama answers, every expected model is loaded and the startup task exists.
        /// A missing startup task is Degraded because the stack still works until the next restart.
        /// </summary>
        public static ToolHealth AiHealth(bool versionAnswered, IReadOnlyList<string> missingModels, bool scheduledTaskPresent)
        {
            // No version answer outranks missing models and task, since nothing below can be
            // trusted without it.
            if (!versionAnswered) return ToolHealth.Down;
            // Null missingModels means the tags answer was unreadable; that alone does not degrade
            // the verdict.
            if ((missingModels != null && missingModels.Count > 0) || !scheduledTaskPresent) return ToolHealth.Degraded;
            return ToolHealth.Ok;
        }

        public static string AiDetail(bool versionAnswered, string version, IReadOnlyList<string> missingModels,
            bool scheduledTaskPresent)
        {
            // Only the no-answer text is shown, so model and task notes never appear on a Down
            // verdict.
            if (!versionAnswered) return Loc.T("HealthNoAnswer");

            var parts = new List<string>();
            // A null version still reports responding, just without the version number.
            parts.Add(version == null ? Loc.T("HealthResponds") : Loc.F("HealthRespondsVersion", version));
            if (missingModels != null && missingModels.Count > 0)
                parts.Add(Loc.F(missingModels.Count == 1 ? "HealthModelMissing" : "HealthModelsMissing",
                    string.Join(", ", missingModels)));
            else if (missingModels != null)
                parts.Add(Loc.T("HealthModelsComplete"));
            // Parts join with ", ", e.g. "responds 0.5, model missing: bge-m3, startup task
            // missing" in localized form.
            if (!scheduledTaskPresent) parts.Add(Loc.T("HealthStartupTaskMissing"));
            return string.Join(", ", parts);
        }

        /// <summary>
        /// Expected models absent from the /api/tags answer, or null when the answer cannot be read.
        /// A tagged name ("qwen3:8b") must match exactly; a bare family name matches any tag of
        /// that family.
        /// </summary>
        public static IReadOnlyList<string> MissingModels(string tagsJson, IReadOnlyList<string> expected)
        {
            // Null signals "unknown", distinct from an empty list, which means every expected
            // model is present.
            if (string.IsNullOrWhiteSpace(tagsJson)) return null;
            try
            {
                var models = JObject.Parse(tagsJson)["models"] as JArray;
                // An answer without a "models" array is treated as unreadable, not as no models
                // loaded.
                if (models == null) return null;
                var tags = models.Select(m => m["name"]?.ToString()).Where(name => !string.IsNullOrEmpty(name)).ToList();
                // Order follows expected, so detail texts list missing models in ExpectedModels
                // order.
                return expected.Where(e => !tags.Any(tag => Matches(tag, e))).ToList();
            }
            catch
            {
                // Any parse failure maps to null so a malformed answer never throws into the
                // status page.
                return null;
            }
        }

        private static bool Matches(string tag, string expected)
        {
            // "bge-m3" matches "bge-m3:latest" or "bge-m3:567m"; only the part before the first
            // colon counts.
            if (!expected.Contains(":"))
                return tag.Split(':')[0].Equals(expected, System.StringComparison.OrdinalIgnoreCase);
            return tag.Equals(expected, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Max works because ToolHealth orders Ok &lt; Degraded &lt; Down; an empty set counts as
        /// Down.
        /// </summary>
        public static ToolHealth Overall(IEnumerable<ToolHealth> tools) =>
            tools.DefaultIfEmpty(ToolHealth.Down).Max();

        /// <summary>
        /// No alert when the verdict is unchanged or when the first check finds everything Ok.
        /// Otherwise the degraded or down tools are named, or the recovery is announced.
        /// </summary>
        public static string AlertFor(ToolHealth? previous, ToolHealth current, IReadOnlyList<ToolReport> tools)
        {
            // Also covers null to null, though current is never null.
            if (previous == current) return null;
            // A first check that finds problems still alerts, so a bad start is never silent.
            if (previous == null && current == ToolHealth.Ok) return null;

            switch (current)
            {
                case ToolHealth.Degraded:
                {
                    var degraded = tools.Where(t => t.Health == ToolHealth.Degraded).Select(t => t.Name).ToList();
                    // Degraded overall with no Degraded tool in the list falls back to the unnamed
                    // text.
                    return degraded.Count == 0
                        ? Loc.T("AlertDegraded")
                        : Loc.F("AlertDegradedNamed", string.Join(", ", degraded));
                }
                case ToolHealth.Down:
                {
                    var down = tools.Where(t => t.Health == ToolHealth.Down).Select(t => t.Name).ToList();
                    if (down.Count == 0) return Loc.T("AlertServiceDown");
                    // JoinNames yields "A", or "A, B and C" with the localized "and".
                    return Loc.F(down.Count == 1 ? "AlertOneDown" : "AlertManyDown", JoinNames(down));
                }
                default:
                    // Reached only for Ok after a non-null, different previous verdict, i.e. a
                    // recovery.
                    return Loc.T("AlertRecovered");
            }
        }

        private static string JoinNames(IReadOnlyList<string> names) =>
            names.Count == 1
                ? names[0]
                : string.Join(", ", names.Take(names.Count - 1)) + " " + Loc.T("ListAnd") + " " + names[names.Count - 1];

        public static string WorkstationsLabel(int? count)
        {
            // Null means the count query could not run, shown apart from zero connected
            // workstations.
            if (count == null) return Loc.T("WorkstationsUnknown");
            if (count == 0) return Loc.T("WorkstationsNone");
            return count == 1 ? Loc.T("WorkstationsOne") : Loc.F("WorkstationsMany", count.Value);
        }
    }
}
