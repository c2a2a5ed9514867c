using System;

namespace CytaVex.Chantier
{
    /// <summary>Étiquette d'un mois dans le header de la timeline.</summary>
    public sealed class TimelineHeaderDto
    {
        public DateTime Month { get; set; }
        /// <summary>
        /// Starts empty rather than null, so a month with no label set still holds a usable string.
        /// </summary>
        public string Label { get; set; } = string.Empty;
        public double WidthPercent { get; set; }
    }

    /// <summary>Repère jalon temporel dans la timeline.</summary>
    public sealed class TimelineMarkerDto
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Same empty-string default as the header label.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        public DateTime Date { get; set; }
        public bool IsReached { get; set; }
        public bool IsOverdue { get; set; }

        /// <summary>0-100 : position horizontale dans le bandeau.</summary>
        public double LeftPercent { get; set; }
    }
}
