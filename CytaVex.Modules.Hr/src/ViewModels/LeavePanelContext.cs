/*
 * Holds one immutable flag, IsRecord, with value equality supplied by the record.
 */
namespace CytaVex.Modules.Hr.ViewModels;

public sealed record LeavePanelContext(bool IsRecord);
