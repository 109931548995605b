// Stand-in for the Aspose.Cells spreadsheet library: the sheets of a workbook and their comments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Cells
{
    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly List<Worksheet> _sheets = new List<Worksheet>();

        /// <summary>The sheet of that name, null when there is none.</summary>
        public Worksheet this[string name] => _sheets.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));

        public int ActiveSheetIndex { get; set; }

        public Worksheet Add(string name)
        {
            var sheet = new Worksheet(name);
            _sheets.Add(sheet);
            return sheet;
        }

        public void Clear() => _sheets.Clear();

        public IEnumerator<Worksheet> GetEnumerator() => _sheets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        internal Worksheet(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public Cells Cells { get; } = new Cells();

        public CommentCollection Comments { get; } = new CommentCollection();

        public VisibilityType VisibilityType { get; set; }
    }

    public class CommentCollection
    {
        internal List<Comment> All { get; } = new List<Comment>();

        public Comment this[int index] => All[index];

        /// <summary>A comment on the cell at row and column; returns its index.</summary>
        public int Add(int row, int column)
        {
            All.Add(new Comment(row, column));
            return All.Count - 1;
        }
    }

    public class Comment
    {
        internal Comment(int row, int column)
        {
            Row = row;
            Column = column;
        }

        /// <summary>
        /// Row and Column are internal in this stub, so only code inside it can read which cell a
        /// comment is on, while Aspose.Cells exposes both as public properties.
        /// </summary>
        internal int Row { get; }

        internal int Column { get; }

        public string Note { get; set; }
    }
}
