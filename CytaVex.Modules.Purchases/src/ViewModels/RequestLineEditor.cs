/*
 * Defines two view models for purchase requests: an editable request line whose properties raise
 * change notifications for binding, and a read-only row that turns a comparison DTO into display
 * values. The row stores only the DTO and recomputes every value on each read.
 */
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.MVVM.Attributes;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CytaVex.Modules.Purchases.ViewModels
{
    /// <summary>
    /// Editable row for one line of a purchase request being authored.
    /// </summary>
    public sealed class RequestLineEditor : ReactiveObject
    {
        public Guid Id { get; set; }

        [Reactive] public string Designation          { get; set; }
        [Reactive] public decimal Quantity            { get; set; }
        [Reactive] public string Unit                 { get; set; }

        public RequestLineEditor()
        {
            Designation = string.Empty;
            // A new line starts at quantity 1 with empty text rather than null.
            Quantity    = 1m;
            Unit        = string.Empty;
        }
    }

    /// <summary>
    /// Display wrapper around <see cref="CytaVex.Purchases.ComparisonRowDto"/> with
    /// formatted, ready-to-render properties for the comparison grid.
    /// </summary>
    public sealed class ComparisonRow
    {
        public ComparisonRow(CytaVex.Purchases.ComparisonRowDto dto) => Dto = dto;

        public CytaVex.Purchases.ComparisonRowDto Dto { get; }

        public string  SupplierName       => Dto.SupplierName;
        /// <summary>
        /// Both totals show the dash placeholder until the offer is received.
        /// </summary>
        public string  TotalText          => Dto.IsReceived ? Money.Format(Dto.TotalExclTax) : "—";
        public string  TotalInclTaxText   => Dto.IsReceived ? Money.Format(Dto.TotalInclTax) : "—";
        public string  DelayText          => Dto.DelayDays is { } d
            ? Plural.Sentence(d, "DaysOne", "DaysMany")
            : "—";
        /// <summary>
        /// A rank of zero or below counts as unranked and renders as the dash.
        /// </summary>
        public string  RankText           => Dto.Rank > 0 ? Dto.Rank.ToString() : "—";
        /// <summary>
        /// Awarded wins over received, so an awarded offer shows the award tag whatever its receipt
        /// flag; StateBrushKey follows the same order.
        /// </summary>
        public string  StateText          => Dto.IsAwarded
            ? LanguageLocalizer.Instance["PriceRequestAwardedTag"]
            : Dto.IsReceived ? LanguageLocalizer.Instance["OfferReceived"] : LanguageLocalizer.Instance["OfferPending"];
        public string  StateBrushKey      => Dto.IsAwarded
            ? "GreenBrush"
            : Dto.IsReceived ? "BlueBrush" : "GrayBrush";

        public bool IsCheapest => Dto.IsCheapest;
        public bool IsFastest  => Dto.IsFastest;
        /// <summary>
        /// The permission check runs only when the offer is received and not yet awarded, because
        /// &amp;&amp; stops at the first false flag.
        /// </summary>
        public bool CanAward =>
            Dto.IsReceived
            && !Dto.IsAwarded
            && PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Create");
    }
}
