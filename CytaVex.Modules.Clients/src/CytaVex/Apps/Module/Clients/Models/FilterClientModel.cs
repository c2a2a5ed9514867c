/*
 * Holds optional client-list filter criteria. HasAnyCriteria is true when any id or Status is set
 * or OnlyOverdueFollowUps is on; all null with the flag false gives false.
 */
using System;
using CytaVex.Clients;

namespace CytaVex.Apps.Module.Clients.Models;

public class FilterClientModel
{
    public Guid? GroupId { get; set; }
    public Guid? ProfessionId { get; set; }
    public Guid? TagId { get; set; }
    public ClientStatus? Status { get; set; }
    public bool OnlyOverdueFollowUps { get; set; }

    public bool HasAnyCriteria =>
        GroupId is not null
        || ProfessionId is not null
        || TagId is not null
        || Status is not null
        || OnlyOverdueFollowUps;
}
