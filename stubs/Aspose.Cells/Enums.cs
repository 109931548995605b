// Stand-in for the Aspose.Cells spreadsheet library: the enum values that the library names.
namespace Aspose.Cells
{
    public enum SaveFormat
    {
        Xlsx,
        Excel97To2003,
        CSV
    }

    public enum FileFormatType
    {
        Unknown,
        Excel97To2003,
        Xlsx
    }

    public enum BackgroundType
    {
        None,
        Solid
    }

    public enum BorderType
    {
        TopBorder,
        BottomBorder,
        LeftBorder,
        RightBorder
    }

    public enum CellBorderType
    {
        None,
        Thin
    }

    public enum TextAlignmentType
    {
        General,
        Center
    }

    public enum TxtValueQuoteType
    {
        Never,
        /// <summary>Only values holding the separator, a quote or a line break are quoted.</summary>
        Minimum
    }

    public enum VisibilityType
    {
        Visible,
        Hidden
    }
}
