using CytaVex.Modules.Accounting.ViewModels;
using Avalonia.ReactiveUI;

namespace CytaVex.Modules.Accounting.Views;

/// <summary>
/// VAT declaration tab: list of every calendar month of the selected year with collected VAT,
/// deductible VAT and the vat-to-pay or deductible VAT-credit.
/// </summary>
public partial class VatDeclarationPage : ReactiveUserControl<VatDeclarationViewModel>;
