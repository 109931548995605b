namespace Quantum.Framework.ImportExport.DTO.Enums
{
    /// <summary>
    /// Excel Format
    /// </summary>
    public enum ExcelFormat
    {

        /// <summary>
        /// Excel file for 1997-2003
        /// </summary>
        Xls = 1,

        /// <summary>
        /// Excel file for 2007 and above.
        /// </summary>
        Xlsx = 2,

        /// <summary>
        /// CSV file
        /// <para>notice !: you need use the Aspose.Cells.LoadOptions to tell the program it is a csv file for import.</para> 
        /// </summary>
        Csv = 3
    }
}
