// Stand-in for the outside HTTP services the app and its services call (one file each here, listed in README.md), bound to 127.0.0.1.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace Servers
{
    public static class ServersHost
    {
        /// <summary>
        /// Builds the server; Port and DataFolder come from appsettings.json, the command line
        /// (--Port=..., --DataFolder=...) or the environment.
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            var port = builder.Configuration.GetValue<int>("Port");
            var dataFolder = Path.GetFullPath(builder.Configuration["DataFolder"] ?? "data");
            Directory.CreateDirectory(dataFolder);
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            var app = builder.Build();
            new SyncService(dataFolder, builder.Configuration["SyncSchema"] ?? "dbo").Map(app);
            new StorageManagerService(dataFolder).Map(app);
            SalesFolderStorage.Map(app);
            new IssueReporterService(dataFolder).Map(app);
            new DirService(dataFolder).Map(app);
            new PushNotificationService().Map(app);
            new PasswordPolicyService(dataFolder).Map(app);
            new UpdaterService(dataFolder).Map(app);
            new RouteOptimizerService(dataFolder).Map(app);
            new ActivityCalendarPlanningService(dataFolder).Map(app);
            new ApprovalsService(dataFolder).Map(app);
            new FactSheetService(dataFolder).Map(app);
            new GamificationService(dataFolder).Map(app);
            new DocumentIntelligenceService(dataFolder).Map(app);
            return app;
        }

        public static void Main(string[] args)
        {
            Create(args).Run();
        }
    }
}
