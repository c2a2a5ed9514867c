// Stand-in for ReactiveUI.Fody.Helpers (package not served): the attribute that the in-solution
// weaver (stubs/ReactiveUI.Fody/Weaver) looks for.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>Marks an auto-property whose setter the weaver turns into RaiseAndSetIfChanged.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
