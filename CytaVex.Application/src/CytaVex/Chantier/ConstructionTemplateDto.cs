/*
 * Holds a template and its phases, computing total length and a phase-order summary on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaVex.Chantier
{
    public sealed class ConstructionTemplateDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public bool IsSystem { get; set; }
        public List<ConstructionTemplatePhaseDto> Phases { get; set; } = new();

        public int TotalDays => Phases.Sum(p => p.DurationDays);
        /// <summary>
        /// Sorts phases by Order before joining. Phases "Dig" (1) and "Pour" (2) give "Dig → Pour".
        /// </summary>
        public string Summary => string.Join(" → ", Phases.OrderBy(p => p.Order).Select(p => p.Name));
    }
}
