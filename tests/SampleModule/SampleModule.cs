using CytaVex.Modularity;

namespace CytaVex.Modules.Sample;

/// <summary>A module that contributes one menu page, for the discovery tests.</summary>
public sealed class SampleModule : FeatureModuleBase
{
    public override IEnumerable<MenuContribution> GetMenuContributions() =>
        [new MenuContribution { PageViewModelType = typeof(SampleModule), Text = "Sample", RequiredPermission = "Pages.Sample" }];
}
