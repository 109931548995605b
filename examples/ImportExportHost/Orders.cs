using Quantum.Framework;
using Quantum.Framework.ImportExport.Abstractions;
using Quantum.Framework.ImportExport.Util;
using System.Collections.Concurrent;

namespace ImportExportHost
{
    /// <summary>What one order import holds: the order (the key sheet) and its lines.</summary>
    public class OrderImport
    {
        public Order? Order { get; set; }

        public List<OrderLine> Lines { get; set; } = new List<OrderLine>();
    }

    public class Order
    {
        public string? OrderNo { get; set; }
        public string? Customer { get; set; }
        public DateTime? OrderDate { get; set; }
        public string? Status { get; set; }
    }

    /// <summary>An order line; it carries the order's fields too, for the merged-sheet error file and the export.</summary>
    public class OrderLine : Order
    {
        public string? Sku { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public string? Warehouse { get; set; }
    }

    /// <summary>The imported orders, kept in the app's memory by order number.</summary>
    public class OrderStore
    {
        private readonly ConcurrentDictionary<string, OrderImport> _orders = new ConcurrentDictionary<string, OrderImport>();

        public List<OrderLine> Lines() => _orders.Values.OrderBy(x => x.Order!.OrderNo).SelectMany(x => x.Lines).ToList();

        /// <summary>The saver of an order import: each order saved in its own scope, three at a time.</summary>
        public static Task SaveAsync(IWorkContext workContext, Quantum.Framework.ImportExport.DTO.Import.DataProcessingMode mode, List<ImportItemResult<OrderImport>> results, ImportTask task)
        {
            return DataProcessor.ProcessConcurrentlyAsync(workContext, results, task, (context, item) =>
            {
                var order = item.Row.Order!;
                var bad = item.Row.Lines.FirstOrDefault(x => x.Quantity <= 0);
                if (bad != null)
                {
                    throw new BusinessException($"Order {order.OrderNo}: quantity of {bad.Sku} must be above 0");
                }
                foreach (var line in item.Row.Lines)
                {
                    line.Customer = order.Customer;
                    line.OrderDate = order.OrderDate;
                    line.Status = order.Status;
                }
                context.ServiceProvider.GetRequiredService<OrderStore>()._orders[order.OrderNo!] = item.Row;
                return Task.CompletedTask;
            });
        }
    }
}
