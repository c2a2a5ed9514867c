using CytaVex.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Hr;

/// <summary>Absences du staff : types, soldes annuels, demandes + circuit d'approbation. Le métier
/// est la source de vérité : il porte seul le CONGÉ APPROUVÉ sur la présence, le pay-run et la paye.</summary>
public interface ILeaveService
{
    // Types
    Task<List<LeaveTypeDto>> GetTypesAsync(bool includeInactive = false);
    /// <summary>
    /// Saving with an id that matches no existing type is the only way this contract offers to
    /// create one; inactive types stay stored and reappear when GetTypesAsync is called with
    /// includeInactive set to true.
    /// </summary>
    Task<LeaveTypeDto> SaveTypeAsync(Guid id, string name, bool countsAgainstBalance, bool isActive);

    // Soldes & leaves
    Task<LeaveBalanceDto> BalanceAsync(Guid employeeId, int year);
    /// <summary>
    /// Every filter is optional and a null filter is not applied, so a call with no arguments lists
    /// leaves of every employee, period and status.
    /// </summary>
    Task<List<LeaveDto>> GetLeavesAsync(Guid? employeeId = null, DateTime? from = null, DateTime? to = null, LeaveStatus? status = null);

    /// <summary>Page serveur du suivi des demandes — même filtres que <see cref="GetLeavesAsync"/>
    /// (employé, période couverte, statut), plus recherche libre et tri côté base (EF translate
    /// tout : enum statut, dates, agrégat employé, nom de type). Rien n'est calculé en mémoire
    /// sur la page.</summary>
    Task<PagedResultDto<LeaveDto>> GetPagedAsync(PagedLeavesRequestDto input);

    /// <summary>Une demande — ou un ENREGISTREMENT DIRECT RH. Vendredi→dimanche ouvré + férié 18 avr.
    /// = 2 jours ; un férié jamais compté ; chevauchement avec une absence existante refusé, et porté
    /// au calendrier qui rend le jour non ouvré.</summary>
    Task<LeaveDto> RequestAsync(Guid employeeId, Guid typeId, DateTime from, DateTime to, string note = null);

    /// <summary>Enregistrement DIRECT par RH : entrée réelle marquée <see cref="LeaveSource.HrRecorded"/>,
    /// VALIDÉE d'emblée et REGARDÉE (flag CURL/SL/PL réellement ouvert) — jamais un brouillon.</summary>
    Task<LeaveDto> RecordAsync(Guid employeeId, Guid typeId, DateTime from, DateTime to,
        string note = null, Guid? justificationFileId = default);

    /// <summary>Verdict en attente d'application (dont maker-checker) — n'est PAS notifié ici :
    /// l'appelant notifie UNE fois la décision réellement appliquée. Wrapper transactionnel atomique :
    /// PIÈCE ACTIVE + verdict + regard + traçabilité en une transaction, sans notification.</summary>
    Task ApplyDecisionAsync(Guid leaveId, bool approved);

    /// <summary>Traitement complet : verdict + regard + notification EXACTEMENT UNE fois.</summary>
    Task DecideAsync(Guid leaveId, bool approved, string reason = null);

    /// <summary>Annule une absence — la propre. Annuler LE JOUR MÊME, ou le LENDEMAIN d'une absence
    /// PONCTUELLE passée (nuit blanche d'événement, voyage retour tardif, enfant malade non prévu) :
    /// la ligne repasse <see cref="LeaveStatus.Cancelled"/> (solde rendu, chevauchement abandonné,
    /// jours rendus) — jamais effacée, la trace garde l'historique. Refus : absence déjà validée, ou
    /// passée au-delà du lendemain (un congé passé n'se déprogramme pas).</summary>
    Task<LeaveDto> CancelAsync(Guid leaveId);

    /// <summary>Jour porté en congé <b>approuvé</b> ? (consulté en lecture par la présence.)</summary>
    Task<bool> IsAbsentAsync(Guid employeeId, DateTime date);
}
