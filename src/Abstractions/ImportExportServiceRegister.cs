/*
 * Registers the import and export executors, Excel builders and tasks with the dependency
 * injection container when the framework calls its service registration hook.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Quantum.Framework.ImportExport.Abstractions
{
    internal class ImportExportServiceRegister : IQuantumServiceRegister
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration, IHostEnvironment hostEnvironment)
        {
            // Scoped lifetime gives each container scope its own instance, shared by everything
            // resolved within that scope.
            services.AddScoped<DataImportExecutor>();
            services.AddScoped<InternalImportExecutor>();
            services.AddScoped<ImportExcelBuilder>();
            services.AddScoped<ImportTask>();

            services.AddScoped<ExportExcelBuilder>();
            services.AddScoped<ExportTask>();
        }
    }
}
