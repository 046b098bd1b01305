using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Configuration;
using Serilog;
using Microsoft.Extensions.DependencyInjection;

namespace ImportFromGalraNex;

/// <summary>
/// Builds a generic host only for configuration, Serilog logging and dependency injection, then
/// runs the form on the STA UI thread.
/// </summary>
static class Program
{
	/// <summary>
	///  The main entry point for the application.
	/// </summary>
	[STAThread]
    private static void Main()
    {
        // To customize application configuration such as set high DPI settings or default font,
        // see https://aka.ms/applicationconfiguration.
        ApplicationConfiguration.Initialize();

        var host = Host.CreateDefaultBuilder()
	        .UseContentRoot(AppContext.BaseDirectory)

	        .ConfigureAppConfiguration((context, config) =>
	        {
		        // appsettings.json is optional and read from the executable's folder, not the
		        // current directory.
		        config
			        .SetBasePath(AppContext.BaseDirectory)
			        .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
                }
            )
            .UseSerilog((hostingContext, services, loggerConfiguration) =>
            {
	            loggerConfiguration.ReadFrom.Configuration(hostingContext.Configuration);
                } 
            )

	        .ConfigureServices((context, services) =>
	        {
		        services.AddSingleton<ImportForm>();
		        // Singleton: one ImportManager is reused for every import in a session; each import
		        // counts its own rows.
		        services.AddSingleton<IImportManager, ImportManager>();
	        })
            .Build();

        // Initializes the native SQLite provider before anything opens a SqliteConnection.
        SQLitePCL.Batteries.Init();

        var mainForm = host.Services.GetRequiredService<ImportForm>();
        Application.Run(mainForm);
    }
}
