/*
 * Checks that every import and export service listed resolves from a scope of the shared test
 * provider. It also checks that applying the Aspose.Cells license with none configured logs an
 * error and does not throw.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quantum.Framework.ImportExport.Abstractions;
using Xunit;

namespace Quantum.Framework.ImportExport.Tests
{
    public class StartTests
    {
        [Fact]
        public void RegisteredServicesResolveFromAScopeAndStartGoesOnUnlicensed()
        {
            // The provider validates scopes, so any scoped service asked for from the root
            // provider would throw; resolving inside a scope avoids that.
            using (var scope = TestHost.Services.CreateScope())
            {
                foreach (var type in new[] { typeof(DataImportExecutor), typeof(InternalImportExecutor), typeof(ImportExcelBuilder), typeof(ImportTask), typeof(ExportExcelBuilder), typeof(ExportTask) })
                {
                    Assert.NotNull(scope.ServiceProvider.GetRequiredService(type));
                }
            }

            AsposeCellsLicense.SetLicense(TestHost.Services);

            // Logs is one queue shared by every test and never cleared, so the check looks for the
            // entry rather than counting entries.
            Assert.Contains(TestHost.Logs, x => x.Level == LogLevel.Error && x.Message == "Aspose.Cell License is null");
        }
    }
}
