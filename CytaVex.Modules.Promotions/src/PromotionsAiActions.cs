/*
 * Supplies the module's AI quick actions, a single convocation draft action that gets the
 * apartment service through the passed factory.
 */
using System.Collections.Generic;
using CytaVex.Modularity;
using CytaVex.Projects.Blocs.Floors.Appartments;

namespace CytaVex.Modules.Promotions;

public static class PromotionsAiActions
{
    public static IEnumerable<IAiQuickAction> Build(
        System.Func<IApartmentAppService> apartments) =>
        new IAiQuickAction[] { new ConvocationDraftAction(apartments) };
}
