using System;
using Avalonia.Controls;

namespace CytaVex.Modules.Purchases.Views;

/// <summary>
/// Joins the view's pieces: the code-built layout (BuildLayout) and its item templates, the
/// request line and offer price rows and the comparison cells from the view's markup files.
/// </summary>
public partial class AddEditPriceRequestView
{
    private void InitializeComponent() => BuildLayout(null, this);

    // AddEditPriceRequestView.OfferTemplates.axaml holds, in order, the offer price row and the comparison
    // status and award cells.
    private static Control BuildPriceTemplate() => XamlRowTemplates.Load("AddEditPriceRequestView.OfferTemplates.axaml", 0);

    private static class ItemTemplates
    {
        public static object BuildRequestLine(IServiceProvider services) => XamlRowTemplates.Load("AddEditPriceRequestView.axaml");

        public static object BuildOfferCard(IServiceProvider services) => BuildSupplierTemplate();

        public static object BuildComparisonStatus(IServiceProvider services) => XamlRowTemplates.Load("AddEditPriceRequestView.OfferTemplates.axaml", 1);

        public static object BuildComparisonAction(IServiceProvider services) => XamlRowTemplates.Load("AddEditPriceRequestView.OfferTemplates.axaml", 2);
    }
}
