// Stand-in for the Aspose.Cells spreadsheet library: save options and the provider that fills
// cells while a workbook is saved.
using System.Text;

namespace Aspose.Cells
{
    /// <summary>
    /// Fills cells while a workbook is saved: for each sheet index whose StartSheet says yes, rows
    /// from NextRow() until -1, StartRow, then cells from NextCell() until -1 and StartCell.
    /// </summary>
    public interface LightCellsDataProvider
    {
        bool IsGatherString();

        bool StartSheet(int sheetIndex);

        int NextRow();

        void StartRow(Row row);

        int NextCell();

        void StartCell(Cell cell);
    }

    public abstract class SaveOptions
    {
        protected SaveOptions(SaveFormat saveFormat)
        {
            SaveFormat = saveFormat;
        }

        public SaveFormat SaveFormat { get; }

        public LightCellsDataProvider LightCellsDataProvider { get; set; }
    }

    public class OoxmlSaveOptions : SaveOptions
    {
        public OoxmlSaveOptions(SaveFormat saveFormat) : base(saveFormat)
        {
        }

        /// <summary>Kept for callers: the stand-in writes no charts.</summary>
        public bool RefreshChartCache { get; set; }

        /// <summary>Kept for callers: the package is written by NPOI, which needs no switch for it.</summary>
        public bool EnableZip64 { get; set; }
    }

    public class XlsSaveOptions : SaveOptions
    {
        public XlsSaveOptions() : base(SaveFormat.Excel97To2003)
        {
        }
    }

    /// <summary>CSV: the first sheet, one line a row, values quoted as QuoteType says.</summary>
    public class TxtSaveOptions : SaveOptions
    {
        public TxtSaveOptions(SaveFormat saveFormat) : base(saveFormat)
        {
        }

        /// <summary>Kept for callers: cells that a provider fills never stay in the workbook here.</summary>
        public bool ClearData { get; set; }

        public Encoding Encoding { get; set; } = Encoding.UTF8;

        public TxtValueQuoteType QuoteType { get; set; }

        public char Separator { get; set; } = ',';
    }
}
