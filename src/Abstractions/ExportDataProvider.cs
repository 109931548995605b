/*
 * Streams one export file through Aspose's LightCells callbacks, which call StartSheet, NextRow,
 * StartRow, NextCell and StartCell in turn. Only sheet 0 is written: first a title row from each
 * ExportCellInfo's display name, then one row per item taken from the shared enumerator in the
 * build info, with each field read by name through FastMember. The provider reports back through
 * the build info: NextFile when the row limit is reached, IsBreak when the data runs out, and
 * NewFileHasLine once a data row has been written. Progress is sent to the export task in steps of
 * twenty rows.
 */
using Aspose.Cells;
using Quantum.Framework.ImportExport.Abstractions.Export;
using FastMember;
using System.Collections.Generic;


namespace Quantum.Framework.ImportExport.Abstractions
{
    /// <summary>
    /// 数据源
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ExportDataProvider<T> : LightCellsDataProvider where T : class
    {
        protected readonly ExportTask _exportTask;
        protected readonly ExportExcelBuilderOption _builderOption;
        private readonly Workbook _workbook;
        private readonly ExportExcelBuildInfo<T> _buildInfo;
        private readonly List<ExportCellInfo> _exportCells;

        protected int CurrentCellIdx { get; private set; } = -1;

        public ExportDataProvider(ExportTask exportTask, ExportExcelBuilderOption builderOption, Workbook workbook, ExportExcelBuildInfo<T> buildInfo, List<ExportCellInfo> exportCells)
        {
            _exportTask = exportTask;
            _builderOption = builderOption;
            _workbook = workbook;
            _buildInfo = buildInfo;
            // Only these two flags are reset; the enumerator and EnumeratorIndex are left as they
            // are, so a provider for a following file carries on from the item where the previous
            // one stopped.
            _buildInfo.NextFile = false;
            _buildInfo.NewFileHasLine = false;
            _exportCells = exportCells;
        }

        /// <summary>
        /// 是否聚合储存字符串
        /// </summary>
        /// <returns></returns>
        public bool IsGatherString()
        {
            return true;
        }
        int currentRowIdx; //当前的行idx
        /// <summary>
        /// Per instance, so each file gets exactly one title row.
        /// </summary>
        bool buildTitleRow = true; //是否已经构造标题行

        /// <summary>
        /// 开始Sheet，主Sheet为sheetIndex=0
        /// </summary>
        /// <param name="sheetIndex"></param>
        /// <returns>是否导出该Sheet</returns>
        public bool StartSheet(int sheetIndex)
        {
            currentRowIdx = 0;
            // Other sheets are skipped, and the row counter restarts for the sheet that is
            // written.
            return sheetIndex == 0;
        }
        protected ObjectAccessor _CurrentObjectAccessor { get; private set; }
        protected T _CurrentObject { get; private set; }
        private readonly int logCount = 20;//进度条的步长
        /// <summary>
        /// 下一行
        /// </summary>
        /// <returns>下一行index,如果没有更多则返回-1</returns>
        public int NextRow()
        {
            // The first call returns row 0 for the title without moving the enumerator.
            if (buildTitleRow)
            {
                buildTitleRow = false;
                return 0;
            }
            // currentRowIdx counts data rows, so with ExcelMaxRows at 1000 rows 1 to 1000 are
            // written and the next call ends the file before MoveNext, leaving that item
            // unconsumed.
            if (currentRowIdx >= _builderOption.ExcelMaxRows)
            {
                _buildInfo.NextFile = true;
                return -1;
            }
            if (!_buildInfo.Enumerator.MoveNext())
            {
                _buildInfo.IsBreak = true;
                return -1;
            }
            else
            {
                _buildInfo.NewFileHasLine = true;
                //构造新的对象
                _CurrentObject = _buildInfo.Enumerator.Current;
                _CurrentObjectAccessor = ObjectAccessor.Create(_buildInfo.Enumerator.Current);

                currentRowIdx++; _buildInfo.EnumeratorIndex++;
                // With logCount 20, Increment(20) fires at items 20, 40 and so on; a final
                // remainder below 20 is not reported here.
                if (_buildInfo.EnumeratorIndex % logCount == 0)
                {
                    _exportTask.Increment(logCount);
                }
                return currentRowIdx;
            }
        }

        /// <summary>
        /// 进入新行
        /// </summary>
        /// <param name="row"></param>
        public void StartRow(Row row)
        {
            // Resetting to -1 makes the next NextCell return column 0.
            CurrentCellIdx = -1;
        }
        protected ExportCellInfo currentCellInfo { get; private set; }
        /// <summary>
        /// 进入下一个单元格
        /// </summary>
        /// <returns>返回下一个cell索引</returns>
        public int NextCell()
        {
            // Column positions follow the order of the ExportCellInfo list.
            if (CurrentCellIdx + 1 >= _exportCells.Count)
            {
                return -1;
            }

            CurrentCellIdx++;
            currentCellInfo = _exportCells[CurrentCellIdx];
            return CurrentCellIdx;
        }

        public void StartCell(Cell cell)
        {
            Style dataStyle = _workbook.CreateStyle();
            dataStyle.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
            dataStyle.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
            dataStyle.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            dataStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
            dataStyle.Pattern = BackgroundType.Solid;
            // Row 0 is the title row: green fill and the display name instead of data.
            if (currentRowIdx == 0)//写标题
            {
                dataStyle.ForegroundColor = System.Drawing.Color.FromArgb(0, 255, 0);
                cell.SetStyle(dataStyle);
                cell.PutValue(currentCellInfo.DisplayName);
            }
            else
            {

                SetDataCell(cell, dataStyle);
            }

        }

        /// <summary>
        /// Subclasses can override this to format values; by default it reads the member named
        /// FieldName from the current object and writes the raw value.
        /// </summary>
        protected virtual void SetDataCell(Cell cell, Style dataStyle)
        {
            object value = _CurrentObjectAccessor[currentCellInfo.FieldName];
            cell.SetStyle(dataStyle);
            cell.PutValue(value);
        }
    }
}
