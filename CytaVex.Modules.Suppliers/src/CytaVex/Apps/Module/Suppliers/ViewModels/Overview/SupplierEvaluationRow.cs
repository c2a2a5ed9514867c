/*
 * Wraps one supplier evaluation and derives its display text, formatting the date with the
 * localizer's culture on each read.
 */
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Suppliers;

namespace CytaVex.Apps.Module.Suppliers.ViewModels.Overview;

/// <summary>One evaluation of the supplier: date, order, the three scores and the comment.</summary>
public sealed class SupplierEvaluationRow(SupplierEvaluationDto dto)
{
    public SupplierEvaluationDto Dto { get; } = dto;
    public string DateText => Dto.Date.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);
    public string OrderText => Dto.PurchaseOrderNumber ?? "—";
    /// <summary>
    /// Overall is rounded to one decimal: scores 4, 5 and 3 with Overall 4.26 read "4/5/3 · 4.3",
    /// and the current thread culture picks the decimal separator.
    /// </summary>
    public string ScoresText => $"{Dto.DelayScore}/{Dto.QualityScore}/{Dto.PriceScore} · {Dto.Overall:0.0}";
    /// <summary>
    /// A null or whitespace-only comment shows as empty text.
    /// </summary>
    public string CommentText => string.IsNullOrWhiteSpace(Dto.Comment) ? string.Empty : Dto.Comment;
}
