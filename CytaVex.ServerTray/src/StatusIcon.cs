/*
 * Builds and caches one notification-area icon per ToolHealth value. On the first request for a
 * value, For draws a filled circle on a transparent 32×32 bitmap and converts it to an icon; later
 * requests return the cached icon.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using CytaVex.Installer.Core;

namespace CytaVex.ServerTray
{
    /// <summary>
    /// The notification-area icon for an overall verdict: a round dot in the colour of the
    /// menu's status dots, drawn once per verdict.
    /// </summary>
    internal static class StatusIcon
    {
        /// <summary>
        /// Nothing here removes or disposes the cached icons, so each lives as long as the process.
        /// </summary>
        private static readonly Dictionary<ToolHealth, Icon> Icons = new Dictionary<ToolHealth, Icon>();

        public static Icon For(ToolHealth health)
        {
            if (Icons.TryGetValue(health, out var icon)) return icon;
            using (var bitmap = new Bitmap(32, 32))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                using (var brush = new SolidBrush(ColorOf(health)))
                {
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    graphics.Clear(Color.Transparent);
                    graphics.FillEllipse(brush, 3, 3, 26, 26);
                }
                // GetHicon makes a separate icon handle, so the bitmap can be disposed right
                // after.
                icon = Icon.FromHandle(bitmap.GetHicon());
            }
            Icons[health] = icon;
            return icon;
        }

        private static Color ColorOf(ToolHealth health)
        {
            switch (health)
            {
                // Ok and Degraded have their own colours; every other value, Down included, takes
                // the default.
                case ToolHealth.Ok: return Color.FromArgb(0x2E, 0x9D, 0x5B);
                case ToolHealth.Degraded: return Color.FromArgb(0xD4, 0xA0, 0x17);
                default: return Color.FromArgb(0xD6, 0x45, 0x45);
            }
        }
    }
}
