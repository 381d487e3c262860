using Blazored.Toast;
using Jalrobex.FocuserManager;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System;
using System.IO;
using System.Runtime.InteropServices;
using TCF_S.Alpaca;
using TCF_S.Alpaca.Data;

// Daily log files, kept 30 days, where the Help page says: Documents/Contoso/Logs/TCF-S on
// Windows and HOME/Contoso/Logs/TCF-S elsewhere.
string logRoot = Environment.GetFolderPath(RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
    ? Environment.SpecialFolder.MyDocuments
    : Environment.SpecialFolder.UserProfile);
Log.Logger = new LoggerConfiguration()
    .WriteTo.Console()
    .WriteTo.File(Path.Combine(logRoot, "Contoso", "Logs", "TCF-S", "TCF-S-.log"), rollingInterval: RollingInterval.Day, retainedFileCountLimit: 30)
    .CreateLogger();

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Host.UseSerilog();
// Blazored.Toast's stylesheet and the Blazor script, also when run from the build output.
builder.WebHost.UseStaticWebAssets();

// Alpaca's JSON names are PascalCase, as the properties are declared.
builder.Services.AddControllers().AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);
builder.Services.AddRazorPages();
builder.Services.AddServerSideBlazor();
builder.Services.AddBlazoredToast();
builder.Services.AddScoped<MenuRefreshService>();
builder.Services.AddSingleton<IUserService, UserService>();
builder.Services.AddScoped<AuthorizationFilter>();

WebApplication app = builder.Build();

new DeviceInstanceManager(new SerilogLogger());

app.UseStaticFiles();
app.UseRouting();
app.MapControllers();
app.MapBlazorHub();
app.MapFallbackToPage("/_Host");

app.Run();
