namespace CytaVex.Migrations
{
    /// <inheritdoc/>
    public partial class TimeSheets : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc/>
        public TimeSheets()
        {
        }
    }
}
