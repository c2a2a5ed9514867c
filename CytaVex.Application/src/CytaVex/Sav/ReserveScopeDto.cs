using System;

namespace CytaVex.Sav
{
    /// <summary>
    /// A reserve-scope candidate for the fix-by-block-complete arming: a management scope equal to, or
    /// ancestor of, the created defect's scope, surfaced for the operator's explicit choice — silent
    /// derivation would arm (and complete) against whichever single level the code assumed.
    /// <para>
    /// <c>PropertyId</c> is the trigger's anchor: for an ancestor scope (a property) it is the trigger's own
    /// <c>PropertyId</c> — also its active identity; for a level scope (stage / block) it is the typed
    /// level entity's own id (the level's <c>Name</c> may repeat across blocks). <c>ResolvedCount</c> is
    /// the number of resolved Travaux arming slots of that scope — the live-safeguard warning count.
    /// </para>
    /// </summary>
    public sealed class ReserveScopeDto
    {
        public Guid PropertyId { get; set; }
        /// <summary>
        /// Two scopes may show the same Label, so the operator's choice must resolve through
        /// PropertyId rather than this text.
        /// </summary>
        public String Label { get; set; } = String.Empty;
        public Int32 ResolvedCount { get; set; }
    }
}
