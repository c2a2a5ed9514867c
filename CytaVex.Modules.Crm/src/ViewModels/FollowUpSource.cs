/*
 * Classifies a follow-up's origin from fixed prefixes of its subject, falling back to CRM.
 */
using System;
using CytaVex.Crm.Dtos;

namespace CytaVex.Apps.Module.Crm.ViewModels;

public static class FollowUpSource
{
    /// <summary>
    /// A null subject is never rental or financing, so KeyOf returns the CRM key for it.
    /// </summary>
    public static bool IsRental(FollowUpDto dto) => dto.Subject is { } s
        && (s.StartsWith("Relance loyers") || s.StartsWith("Mise en demeure loyers"));

    public static bool IsFinancing(FollowUpDto dto) => dto.Subject is { } s
        && s.StartsWith("Pièces dossier crédit");

    /// <summary>
    /// La clé de libellé de la source du suivi.
    /// </summary>
    public static string KeyOf(FollowUpDto dto) => IsRental(dto) ? "FollowUpSourceRental"
        : IsFinancing(dto) ? "FollowUpSourceFinancing" : "FollowUpSourceCrm";
}
