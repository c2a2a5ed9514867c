using CytaVex.Realtime;
using CytaVex.Realtime.Hub;

// The presence hub: one SignalR endpoint every desktop client joins, plus the health request the
// server tray probes. Runs as the Windows service the server components register, or in a console.
var builder = WebApplication.CreateBuilder(args);
builder.Host.UseWindowsService(options => options.ServiceName = "CytaVexRealtime");
builder.WebHost.UseUrls($"http://*:{builder.Configuration.GetValue(RealtimeContract.PortSettingKey, RealtimeContract.DefaultPort)}");
builder.Services.AddSignalR();
builder.Services.AddSingleton<PresenceRegistry>();

var app = builder.Build();
app.MapGet("/health", () => "OK");
app.MapHub<PresenceHub>(RealtimeContract.HubPath);
app.Run();
