/*
 * Carries optional group, profession and tag ids for filtering clients; each may be null.
 */
using System;

namespace cytaVex.apps.Module.Clients.Models;

public class FilterClientModel
{
    public Guid? GroupId { get; set; }
    public Guid? ProfessionId { get; set; }
    public Guid? TagId { get; set; }
}
