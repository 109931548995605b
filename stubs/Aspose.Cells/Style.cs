// Stand-in for the Aspose.Cells spreadsheet library: cell styles (number format, fill, vertical
// alignment, borders, font colour), kept as values and written to the file on save.
using System.Collections.Generic;
using System.Drawing;

namespace Aspose.Cells
{
    public class Style
    {
        /// <summary>Excel number format, such as "@" or "yyyy-mm-dd".</summary>
        public string Custom { get; set; }

        public Color ForegroundColor { get; set; }

        public BackgroundType Pattern { get; set; }

        public TextAlignmentType VerticalAlignment { get; set; }

        public BorderCollection Borders { get; } = new BorderCollection();

        public Font Font { get; } = new Font();

        public void Copy(Style style)
        {
            Custom = style.Custom;
            CopyFormatting(style);
        }

        /// <summary>Everything but the number format.</summary>
        internal void CopyFormatting(Style style)
        {
            ForegroundColor = style.ForegroundColor;
            Pattern = style.Pattern;
            VerticalAlignment = style.VerticalAlignment;
            Font.Color = style.Font.Color;
            foreach (var border in style.Borders.All)
            {
                Borders[border.Key].LineStyle = border.Value.LineStyle;
            }
        }

        /// <summary>The same text for styles that look the same, so the file holds each look once.</summary>
        internal string Key(string numberFormat)
        {
            var borders = string.Join(",", Borders.All.Values);
            return $"{numberFormat}|{ForegroundColor.ToArgb()}|{Pattern}|{VerticalAlignment}|{Font.Color.ToArgb()}|{borders}";
        }
    }

    public class Font
    {
        public Color Color { get; set; }
    }

    public class Border
    {
        public CellBorderType LineStyle { get; set; }

        public override string ToString() => LineStyle.ToString();
    }

    public class BorderCollection
    {
        internal SortedDictionary<BorderType, Border> All { get; } = new SortedDictionary<BorderType, Border>();

        public Border this[BorderType borderType]
        {
            get
            {
                if (!All.TryGetValue(borderType, out var border))
                {
                    border = new Border();
                    All.Add(borderType, border);
                }
                return border;
            }
        }
    }

    public class CellsFactory
    {
        public Style CreateStyle() => new Style();
    }

    /// <summary>Which parts of a style Cells.ApplyStyle applies.</summary>
    public class StyleFlag
    {
        private bool _all;

        /// <summary>Setting it sets every flag; a flag set after it still counts.</summary>
        public bool All
        {
            get => _all;
            set
            {
                _all = value;
                NumberFormat = value;
            }
        }

        public bool NumberFormat { get; set; }
    }
}
