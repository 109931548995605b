// The example host: it does the framework host's part for this library and maps one endpoint a job.
using ImportExportHost;
using Quantum.Framework;
using Quantum.Framework.ImportExport;
using Quantum.Framework.ImportExport.Abstractions;
using Quantum.Framework.ImportExport.Abstractions.Export;
using Quantum.Framework.ImportExport.Abstractions.Interfaces;
using Quantum.Framework.ImportExport.DTO.Enums;
using Quantum.Framework.QuantumContexts;
using Quantum.Framework.Redis;
using Quantum.Framework.WebApp.FileEx;
using Quantum.Framework.WorkContexts;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;
var root = builder.Environment.ContentRootPath;

// The framework's pieces.
services.AddScoped<IWorkContext, WorkContext>();
// Falls back to a local Redis on the default port when no "Redis" setting is given.
services.AddSingleton<IRedisClient>(new RedisClient(builder.Configuration["Redis"] ?? "localhost:6379"));

// What the library asks its caller for.
var fileService = new FolderFileService(builder.Configuration["FileStorage"] ?? Path.Combine(Path.GetTempPath(), "ImportExportHost", "files"));
// Kept in a variable as well as registered, because the export endpoint looks up order statuses on
// it directly.
var codeService = new JsonCodeService(Path.Combine(AppContext.BaseDirectory, "codes.json"));
services.AddSingleton<IExcelTemplateGetter>(new JsonTemplateGetter(Path.Combine(AppContext.BaseDirectory, "templates.json")));
services.AddSingleton<IFileService>(fileService);
services.AddSingleton<IBusinessExceptionFactory, BusinessExceptionFactory>();
services.AddSingleton<IConfigSysCodeService>(codeService);
services.AddSingleton<IWmsSysCodeService>(codeService);
services.AddSingleton<OrderStore>();

// As the framework's host does: every service register of the library's assembly.
foreach (var type in typeof(DataImportExecutor).Assembly.GetTypes().Where(x => typeof(IQuantumServiceRegister).IsAssignableFrom(x) && !x.IsAbstract))
{
    ((IQuantumServiceRegister)Activator.CreateInstance(type)!).ConfigureServices(services, builder.Configuration, builder.Environment);
}

var app = builder.Build();
// Assigned after Build and before the licence call and the first request, since the provider
// exists only once the app is built.
Context.RootServiceProvider = app.Services;
AsposeCellsLicense.SetLicense(app.Services);

// Registered first, so it wraps every endpoint. Only BusinessException becomes a 400 with its
// message as plain text, and any other exception passes on unchanged.
app.Use(async (context, next) =>
{
    try
    {
        await next();
    }
    catch (BusinessException ex)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        await context.Response.WriteAsync(ex.Message);
    }
});

app.MapGet("/import/templates/{configId}", async (string configId, ImportExcelBuilder excelBuilder) =>
{
    var template = await excelBuilder.BuildImportTemplate(configId);
    // Results.File disposes the stream after sending, which is when NewFileStream_DeleteOnClose's
    // stream is closed.
    return Results.File(template.TempFilePath.NewFileStream_DeleteOnClose(), template.MIME, template.OriginalFileName);
});

// Form binding of IFormFile marks the endpoint as needing antiforgery validation; disabling it
// lets a plain multipart POST through without a token.
app.MapPost("/import", (IFormFile? file, DataImportExecutor executor) => executor.ImportExcelAsync<OrderImport>(file!, OrderStore.SaveAsync))
    .DisableAntiforgery();

app.MapGet("/import/progress/{taskId}", (string taskId, DataImportExecutor executor) => executor.GetImportTaskProgress(taskId));

app.MapPost("/export", async (ExcelFormat format, int? maxRows, bool? newUI, OrderStore store, ILogger<Program> logger) =>
{
    var lines = store.Lines();
    // Each name must match an OrderLine property, or GetProperty's null fails the request. Only
    // OrderDate (yyyy-MM-dd) and Price (#,##0.00) get a format; the other columns get null.
    var cells = new[] { "OrderNo", "Customer", "OrderDate", "Status", "Sku", "Quantity", "Price", "Warehouse" }
        .Select(x => typeof(OrderLine).GetProperty(x)!)
        .Select(x => new ExportCellInfo { PropertyInfo = x, FieldType = x.PropertyType, DisplayName = x.Name, Width = 16, FormatString = x.Name == "OrderDate" ? "yyyy-MM-dd" : x.Name == "Price" ? "#,##0.00" : null! })
        .ToList();
    var option = new ExportExcelBuilderOption { SheetName = "Order lines", FileName = "OrderLines", ExcelFormat = format };
    // Without maxRows, the option keeps its own default row limit per file.
    if (maxRows.HasValue)
    {
        option.ExcelMaxRows = maxRows.Value;
    }
    GetExportDataProvider<OrderLine>? provider = null;
    // Only the new-UI export gets a provider and the status conversion; otherwise provider stays
    // null when passed to ExcelExport.
    if (newUI == true)
    {
        var statuses = codeService.GetPrivateCodeDetail("ORDER_STATUS");
        // A status code with no entry in ORDER_STATUS is exported as the code itself.
        option.ConvertDic["Status"] = code => statuses.FirstOrDefault(x => x.CodeId == code)?.CodeName ?? code;
        provider = (task, builderOption, workbook, buildInfo, exportCells) => new NewUIExportDataProvider<OrderLine>(task, builderOption, workbook, buildInfo, exportCells);
    }

    // The export runs in its own scope, so its ExportTask and builder outlive this request.
    var scope = Context.CreateScopeWithWorkContextForNewTask();
    var exportTask = scope.WorkContext.ServiceProvider.GetRequiredService<ExportTask>();
    // The task is started with the line count as its total before any work runs, so the caller
    // gets an id it can poll right away.
    var taskId = await exportTask.BeginTask(Guid.NewGuid().ToString("N"), lines.Count, "Order lines");
    // Runs without awaiting, so the request returns the id at once. lines is a list built for this
    // request, so imports that finish meanwhile do not change this export.
    _ = Task.Run(async () =>
    {
        using (scope)
        {
            try
            {
                var exportBuilder = scope.WorkContext.ServiceProvider.GetRequiredService<ExportExcelBuilder>();
                await exportTask.SetCompleted(exportBuilder.ExcelExport(option, lines, cells, (level, message) => logger.Log(level, message), provider!));
            }
            catch (Exception ex)
            {
                // Records the failure on the task so the progress endpoint reports it. The scope
                // is disposed on both paths.
                await exportTask.SetError(ex);
            }
        }
    });
    return taskId;
});

app.MapGet("/export/progress/{taskId}", (string taskId, ExportTask exportTask) => exportTask.GetExportTaskProgress(taskId));

app.MapGet("/files/{name}", (string name) =>
{
    // Path.GetFileName keeps only the last segment, so the lookup stays inside the storage folder.
    // The MIME type is chosen from the extension by MimeKit.
    var path = Path.Combine(fileService.Folder, Path.GetFileName(name));
    return File.Exists(path) ? Results.File(path, MimeKit.MimeTypes.GetMimeType(path), name) : Results.NotFound();
});

app.Run();
