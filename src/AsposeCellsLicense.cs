/*
 * Applies an Aspose.Cells license read from a resource embedded in this assembly, logging progress
 * through a logger taken from the supplied service provider. If the resource is missing, it logs
 * an error and returns without setting any license.
 */
using Aspose.Cells;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.IO;

namespace Quantum.Framework.ImportExport
{
    /// <summary>
    /// Aspose.Cells License为空则使用默认的License
    /// </summary>
    public class AsposeCellsLicense
    {
        /// <summary>
        /// 重写加载License文件实现，加载自己的License
        /// </summary>
        /// <param name="serviceProvider"></param>
        public static void SetLicense(IServiceProvider serviceProvider)
        {
            // GetRequiredService throws if no ILoggerFactory is registered, so logging must be
            // configured on the provider before this runs.
            var logger = serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger("Startup Init Service");
            logger.LogInformation($"Aspose.Cell License init...");

            string resourceName = "Quantum.Framework.ImportExport.Abstractions.Aspose.Cells.NET.lic";
            // The manifest resource name must match the embedded file's namespace-qualified name
            // exactly, or the stream comes back null.
            using (Stream stream = typeof(AsposeCellsLicense).Assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    logger.LogError($"Aspose.Cell License is null");
                    return;
                }
                Aspose.Cells.License license = new Aspose.Cells.License();
                // SetLicense reads from the stream, so it has to run inside the using block before
                // the stream is disposed.
                license.SetLicense(stream);

                logger.LogInformation($"Aspose.Cell init completed");
            }
        }
    }
}
