/*
 * One row of the project list, carrying the project's id, text fields, block count, nullable cost
 * totals, draft flag, current status and a non-nullable date.
 */
using cytaVex.Enums;
using cytaVex.Projects;
using System;

namespace cytaVex.Repositories.Projects.Dto;

public class GetAllProjectsDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public string Description { get; set; }
    public int BlocksQty { get; set; }
    public decimal? TotalCost { get; set; }
    public decimal? OverAllTotal { get; set; }
    public bool IsDraft { get; set; }
    public ProjectStatus CurrentProjectStatus { get; set; }
    public DateTime ProjectDate { get; set; }


    public double Progress { get; set; } = new Random().Next(10, 100);
}
