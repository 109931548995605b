/*
 * Builds one service provider, shared by every test, in the way the framework's host does. Fakes
 * for the host-side services go in first: template configs, file storage, business exceptions,
 * system code lookups and a logger that records into a queue. Then every concrete
 * IQuantumServiceRegister in the framework assembly adds its own services. The provider is also
 * stored in Context.RootServiceProvider. Static initializers run in textual order, so Logs,
 * Configs and Storage exist before Build runs.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Quantum.Framework.ImportExport.Abstractions;
using Quantum.Framework.ImportExport.Abstractions.Interfaces;
using Quantum.Framework.ImportExport.DTO.Import;
using Quantum.Framework.QuantumContexts;
using Quantum.Framework.Redis;
using Quantum.Framework.WorkContexts;
using System.Collections.Concurrent;

namespace Quantum.Framework.ImportExport.Tests
{
    /// <summary>The services built as the framework's host builds them, with the tests' own host-side services.</summary>
    public static class TestHost
    {
        /// <summary>
        /// A concurrent queue, because xUnit can run test classes in parallel and all of them log
        /// through the same provider.
        /// </summary>
        public static readonly ConcurrentQueue<(LogLevel Level, string Message)> Logs = new ConcurrentQueue<(LogLevel, string)>();
        /// <summary>
        /// Three configs: "orders" on two sheets, "orders-merged" on one sheet, and "orders-off",
        /// which is inactive. TemplateGetter serves this same list.
        /// </summary>
        public static readonly List<UdfImportConfigDTO> Configs = new List<UdfImportConfigDTO> { OrderConfig("orders", false), OrderConfig("orders-merged", true), OrderConfig("orders-off", false, active: false) };
        /// <summary>
        /// CreateDirectory returns the existing directory when it is already there. Files moved in
        /// by FileService stay between runs.
        /// </summary>
        public static readonly string Storage = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ImportExportTests")).FullName;
        /// <summary>
        /// Declared last so that the fields above are already set when Build runs.
        /// </summary>
        public static readonly IServiceProvider Services = Build();

        /// <summary>The host sets the root provider at start; the tests' assembly does so on load.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Start() => _ = Services;

        private static IServiceProvider Build()
        {
            var services = new ServiceCollection();
            services.AddLogging(x => x.AddProvider(new ListLoggerProvider()));
            services.AddScoped<IWorkContext, WorkContext>();
            services.AddSingleton<IRedisClient>(new RedisClient(Environment.GetEnvironmentVariable("REDIS") ?? "localhost:6379"));
            services.AddSingleton<IExcelTemplateGetter, TemplateGetter>();
            services.AddSingleton<IFileService, FileService>();
            services.AddSingleton<IBusinessExceptionFactory, ExceptionFactory>();
            services.AddSingleton<IConfigSysCodeService, CodeService>();
            services.AddSingleton<IWmsSysCodeService, CodeService>();
            // Every register receives this empty configuration and a default hosting environment.
            var configuration = new ConfigurationBuilder().Build();
            // Each concrete register type is created through Activator, so it needs a public
            // parameterless constructor. These run after the fakes, so a register that adds the
            // same service type with Add would win single resolution, while TryAdd would keep the
            // fake.
            foreach (var type in typeof(DataImportExecutor).Assembly.GetTypes().Where(x => typeof(IQuantumServiceRegister).IsAssignableFrom(x) && !x.IsAbstract))
            {
                ((IQuantumServiceRegister)Activator.CreateInstance(type)!).ConfigureServices(services, configuration, new Microsoft.Extensions.Hosting.Internal.HostingEnvironment());
            }
            // ValidateScopes makes a scoped service resolved from the root throw, which is why
            // tests open a scope first.
            var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true });
            Context.RootServiceProvider = provider;
            return provider;
        }

        /// <summary>
        /// The whole array becomes the file body under form field "file". name is only the reported
        /// file name and does not affect the content.
        /// </summary>
        public static IFormFile FormFile(byte[] data, string name) => new FormFile(new MemoryStream(data), 0, data.Length, "file", name);

        /// <summary>
        /// DISPLAY_NAME is set to the field name, so template titles equal field names. Every field
        /// built here is importable.
        /// </summary>
        public static MetaImportFieldDTO Field(string name, string model, string sheet, int seq, int sort, bool key = false, bool required = false, string dicCode = null, string dicSource = null, string defaultValue = null, string comment = null)
        {
            return new MetaImportFieldDTO { FIELD_NAME = name, DISPLAY_NAME = name, SHEET_MODEL = model, SHEET_NAME = sheet, SHEET_SEQ_NO = seq, SORT_ID = sort, IS_IMPORT = true, IS_KEY_FIELD = key, IS_REQUIRED = required, DIC_CODE = dicCode, DIC_SOURCE = dicSource, DEFAULT_VALUE = defaultValue, COLUMN_COMMENT = comment };
        }

        /// <summary>Orders (key OrderNo) on sheet 1 and their lines on sheet 2, or all on one sheet when merged.</summary>
        private static UdfImportConfigDTO OrderConfig(string id, bool merged, bool active = true)
        {
            // When merged, the line fields move onto the Orders sheet with sequence 1. Sort ids 1
            // to 6 still give one column order across both layouts.
            string lineSheet = merged ? "Orders" : "Lines";
            int lineSeq = merged ? 1 : 2;
            return new UdfImportConfigDTO
            {
                MetaImportConfig = new MetaImportConfigDTO { UDF_IMPORT_ID = id, TEMPLATE_NAME = id, EXCEL_FORMAT = DTO.Enums.ExcelFormat.Xlsx, IS_ACTIVE = active, IS_MERGE_SHEET = merged },
                MetaImportFields = new List<MetaImportFieldDTO>
                {
                    Field("OrderNo", "Order", "Orders", 1, 1, key: true, required: true),
                    Field("Customer", "Order", "Orders", 1, 2, required: true, comment: "customer code"),
                    Field("Status", "Order", "Orders", 1, 3, dicCode: "ORDER_STATUS", dicSource: "privatesyscode", defaultValue: "New"),
                    Field("Sku", "Lines", lineSheet, lineSeq, 4, required: true),
                    Field("Quantity", "Lines", lineSheet, lineSeq, 5),
                    Field("Warehouse", "Lines", lineSheet, lineSeq, 6, dicCode: "WAREHOUSE", dicSource: "wmssyscode"),
                },
            };
        }

        private class TemplateGetter : IExcelTemplateGetter
        {
            /// <summary>
            /// Returns null for an unknown id and also returns inactive configs; the builder
            /// decides what either case means.
            /// </summary>
            public Task<UdfImportConfigDTO> GetImportConfigAsync(string configId) => Task.FromResult(Configs.FirstOrDefault(x => x.MetaImportConfig.UDF_IMPORT_ID == configId));

            /// <summary>
            /// Returns the shared list itself, not a copy.
            /// </summary>
            public Task<List<UdfImportConfigDTO>> GetAuthorizedImportConfigs() => Task.FromResult(Configs);
        }

        private class FileService : IFileService
        {
            /// <summary>
            /// Moves the file, so the local file no longer exists afterwards. It keeps the file
            /// name, and File.Move throws if a file with that name is already in Storage.
            /// </summary>
            public string SaveAndDeleteFile(string localFile)
            {
                var stored = Path.Combine(Storage, Path.GetFileName(localFile));
                File.Move(localFile, stored);
                return stored;
            }
        }

        /// <summary>
        /// The exception type the tests assert on, produced through ExceptionFactory.
        /// </summary>
        public class BusinessException : Exception
        {
            public BusinessException(string message, Exception inner = null) : base(message, inner)
            {
            }
        }

        private class ExceptionFactory : IBusinessExceptionFactory
        {
            public Exception NewBusinessException(string msg) => new BusinessException(msg);

            public Exception NewBusinessException(string msg, Exception ex) => new BusinessException(msg, ex);
        }

        private class CodeService : IConfigSysCodeService, IWmsSysCodeService
        {
            /// <summary>
            /// ORDER_STATUS gives N/New and S/Shipped. Any other code type, including WAREHOUSE,
            /// gives WH01/North. All three lookups share this, so the dictionary source never
            /// changes the result.
            /// </summary>
            private static List<SysCodeDetail> Codes(string codeType) => codeType == "ORDER_STATUS"
                ? new List<SysCodeDetail> { new SysCodeDetail { CodeId = "N", CodeName = "New" }, new SysCodeDetail { CodeId = "S", CodeName = "Shipped" } }
                : new List<SysCodeDetail> { new SysCodeDetail { CodeId = "WH01", CodeName = "North" } };

            public List<SysCodeDetail> GetPublicCodeDetail(string codeType) => Codes(codeType);

            public List<SysCodeDetail> GetPrivateCodeDetail(string codeType) => Codes(codeType);

            public List<SysCodeDetail> GetWmsCodeDetail(string codeType) => Codes(codeType);
        }

        /// <summary>
        /// One object serves as the provider and as every logger, ignoring the category. IsEnabled
        /// is always true, so every level is captured as the formatter's text only; the exception
        /// object is not kept.
        /// </summary>
        private class ListLoggerProvider : ILoggerProvider, ILogger
        {
            public ILogger CreateLogger(string categoryName) => this;

            /// <summary>
            /// Scopes are not tracked; callers get null back.
            /// </summary>
            public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

            public bool IsEnabled(LogLevel logLevel) => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) => Logs.Enqueue((logLevel, formatter(state, exception)));

            public void Dispose()
            {
            }
        }
    }

    /// <summary>
    /// Groups one order with its lines.
    /// </summary>
    public class OrderImport
    {
        public Order Order { get; set; }

        public List<OrderLine> Lines { get; set; }
    }

    public class Order
    {
        public string OrderNo { get; set; }
        public string Customer { get; set; }
        public string Status { get; set; }
    }

    /// <summary>Carries the order's fields too, as the merged-sheet error file writes them onto each line.</summary>
    public class OrderLine : Order
    {
        public string Sku { get; set; }
        /// <summary>
        /// Quantity is a non-nullable int, unlike ShipDate and Price, which have no field in
        /// OrderConfig.
        /// </summary>
        public int Quantity { get; set; }
        public string Warehouse { get; set; }
        public DateTime? ShipDate { get; set; }
        public decimal? Price { get; set; }
    }
}
