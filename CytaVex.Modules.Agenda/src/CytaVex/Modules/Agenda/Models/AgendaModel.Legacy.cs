/*
 * Holds one agenda entry's text, start and end times, and status.
 */
namespace cytaVex.Modules.Agenda.Models
{
    public class AgendaModel
    {
        public string Text { get; set; } = "";

        public DateTime Begin { get; set; }

        public DateTime End { get; set; }

        public Status Status { get; set; }
    }
}
