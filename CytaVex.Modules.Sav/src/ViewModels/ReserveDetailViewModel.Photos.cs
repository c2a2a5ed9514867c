namespace CytaVex.Modules.Sav.ViewModels;

public partial class ReserveDetailViewModel
{
    /// <summary>An intervention order (purchase order) carries the provider's quoted cost.</summary>
    public bool HasOrder => Reserve?.CostPurchaseOrderId is not null;

    public bool HasBeforePhoto => Reserve?.BeforePhotoId is not null;

    public bool HasAfterPhoto => Reserve?.ResolutionPhotoId is not null;
}
