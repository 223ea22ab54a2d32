/*
 * Runs startup behind a splash window: sets the en-US culture, marks the process DPI-aware, builds
 * the service provider, migrates the database, runs the date check, then shows the main window and
 * closes the splash. ConfigureServices must run before anything reads
 * AppBootstrapper.ServiceProvider.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Lantavia.Data;
using Lantavia.UI.Helper;
using Lantavia.UI.Views.Helper;
using Thread = System.Threading.Thread;

namespace Lantavia;



public partial class App
{

    [DllImport("user32.dll")]
    private static extern bool SetProcessDPIAware();
   


    protected override void OnStartup(StartupEventArgs e)
    {
        var splash = new SplashScreenWindow();
        splash.Show();
        AdministratorCheker.IsAdministratorAndShowInfo();
  
        CultureInfo culture = new("en-US");


        // Default cultures cover threads created later; the current thread already exists, so it
        // is set separately below.
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;


        Thread.CurrentThread.CurrentCulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;

        base.OnStartup(e);

        if (Environment.OSVersion.Version.Major >= 6)
            SetProcessDPIAware();

        AppBootstrapper.ConfigureServices();

     
        using (var scope = AppBootstrapper.ServiceProvider.CreateScope())
        {
            var dbContext = scope.ServiceProvider.GetRequiredService<AppDbContext>();

            IEnumerable<string> pendingMigrations = dbContext.Database.GetPendingMigrations();

            // The backup runs only when migrations are pending, so the file is copied before
            // Migrate changes its schema.
            if (pendingMigrations.Any())
            {
                DatabaseBackupHelper.BackupDatabase("LantaviaDatabase2.db");
            }
            dbContext.Database.Migrate();
        }


        DateValidationManager.EnsureValidDate();

        // The window is resolved from the container so its constructor dependencies are injected,
        // and it is sized to the screen before Show.
        var mainWindow = AppBootstrapper.ServiceProvider.GetRequiredService<MainWindow>();
        Current.MainWindow = mainWindow;

        WindowSizeHelper.AdjustWindowToScreen(mainWindow);
        mainWindow.Show();

        splash.Close();


    }
}
