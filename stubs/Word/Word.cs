/*
 * Stand-in for Microsoft Word's interop assembly (Microsoft.Office.Interop.Word). Word is a host
 * program that this machine lacks, so this plain replacement holds only the types and members that
 * ReportGen's three reports call, in the forms they call them. A document is an ordered list of
 * paragraphs (strings), fields and tables. The reports select, replace and insert text and turn it
 * into tables as they would in Word; SaveAs writes the result as UTF-8 text: a paragraph a line, a
 * table a line per row with its cells joined by tabs, and a field still in place as { CODE }.
 * Formatting and Visible are kept as plain values and change no text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Members take C#'s default numbering from 0, not Word's values: Word's wdTableFormatSimple3
    /// is 3 and its border types are negative, so only code that uses these names, not their
    /// numbers, behaves as with Word.
    /// </summary>
    public enum WdTableFormat { wdTableFormatNone, wdTableFormatSimple3, wdTableFormatElegant }
    public enum WdColor { wdColorAutomatic, wdColorWhite }
    public enum WdTextureIndex { wdTextureNone }
    public enum WdParagraphAlignment { wdAlignParagraphLeft, wdAlignParagraphCenter }
    public enum WdBorderType { wdBorderTop, wdBorderLeft, wdBorderBottom, wdBorderRight, wdBorderHorizontal, wdBorderVertical }
    public enum WdLineStyle { wdLineStyleNone, wdLineStyleSingle }
    public enum WdLineWidth { wdLineWidth025pt, wdLineWidth150pt }
    public enum WdAutoFitBehavior { wdAutoFitWindow }
    public enum WdOrientation { wdOrientPortrait }

    public class _Application
    {
        public Documents Documents { get; } = new Documents();
        public bool Visible { get; set; }

        public Selection Selection
        {
            get { return Documents.Active == null ? null : Documents.Active.Selection; }
        }
    }

    public class Application : _Application { }

    public class ApplicationClass : Application { }

    public class Documents
    {
        internal Document Active;

        /// <summary>
        /// Starts a document from a .dotx template (its word/document.xml), or an empty one when no
        /// template path is given, and makes it the one the selection works in.
        /// </summary>
        public Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
        {
            // NewTemplate, DocumentType and Visible are ignored here; in Word, NewTemplate true
            // opens the document as a template and Visible sets whether its window shows.
            Active = new Document();
            if (Template is string)
                Active.Load((string)Template);
            return Active;
        }

        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible)
        {
            return Add(Template, NewTemplate, DocumentType, Visible);
        }
    }

    public class _Document
    {
        internal List<object> Nodes = new List<object>();
        internal Selection Selection;

        public _Document()
        {
            Selection = new Selection(this);
        }

        public PageSetup PageSetup { get; } = new PageSetup();

        public Fields Fields
        {
            get { return new Fields(this); }
        }

        public Range Content
        {
            get { return new Range(this, 0, Nodes.Count); }
        }

        internal Range Span(object node)
        {
            int at = Nodes.IndexOf(node);
            return new Range(this, at, at + 1);
        }

        /// <summary>
        /// Each paragraph of the body gives its text, or, where it holds fields, one field per
        /// field instruction (w:fldSimple's w:instr or w:instrText).
        /// </summary>
        internal void Load(string template)
        {
            XmlDocument xml = new XmlDocument();
            using (ZipArchive zip = new ZipArchive(File.OpenRead(template)))
            using (Stream part = zip.GetEntry("word/document.xml").Open())
                xml.Load(part);

            XmlNamespaceManager ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            foreach (XmlNode paragraph in xml.SelectNodes("//w:body/w:p", ns))
            {
                XmlNodeList codes = paragraph.SelectNodes(".//w:fldSimple/@w:instr | .//w:instrText", ns);
                if (codes.Count == 0)
                    Nodes.Add(paragraph.InnerText);
                foreach (XmlNode code in codes)
                    Nodes.Add(new Field(this, code.InnerText));
            }
        }

        public void SaveAs(object FileName)
        {
            // Always plain text, unlike Word, which saves in its own document format unless
            // FileFormat names another; the overload below drops FileFormat, the passwords and
            // every other option Word applies.
            File.WriteAllText(FileName.ToString(), string.Join("\n", Nodes) + "\n", new UTF8Encoding(false));
        }

        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
            ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
        {
            SaveAs(FileName);
        }
    }

    public class Document : _Document { }

    public class DocumentClass : Document { }

    /// <summary>
    /// A span of whole document entries (End exclusive; Start == End is an insertion point), or,
    /// when Table is set, that table or one of its rows, cells or columns (0 where all are meant).
    /// </summary>
    public class Range
    {
        internal _Document Doc;
        internal int Start;
        internal int End;
        internal Table Table;
        internal int Row;
        internal int Column;

        internal Range(_Document doc, int start, int end)
        {
            Doc = doc;
            Start = start;
            End = end;
        }

        public Font Font { get; } = new Font();
        public Paragraphs Paragraphs { get; } = new Paragraphs();
        public Borders Borders { get; } = new Borders();

        /// <summary>
        /// The entries' text, a paragraph a line; a field gives its code.
        /// </summary>
        public string Text
        {
            get
            {
                // Entries are joined by \r with none after the last, whereas Word's Range.Text
                // ends each paragraph, the last one too, with its \r mark.
                return string.Join("\r", Doc.Nodes.GetRange(Start, End - Start)
                    .Select(node => node is Field ? ((Field)node).CodeText : node.ToString()));
            }
        }

        public void Select()
        {
            Doc.Selection.Set(Start, End, Table, Row, Column);
        }
    }

    public class Selection : Range
    {
        internal Selection(_Document doc) : base(doc, 0, 0) { }

        public Shading Shading { get; } = new Shading();
        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();

        public Range Range
        {
            get { return new Range(Doc, Start, End) { Table = Table, Row = Row, Column = Column }; }
        }

        public Rows Rows
        {
            // All rows of the selected table, unlike Word, whose Selection.Rows holds only the
            // rows the selection spans.
            get { return Table.Rows; }
        }

        internal void Set(int start, int end, Table table = null, int row = 0, int column = 0)
        {
            Start = start;
            End = end;
            Table = table;
            Row = row;
            Column = column;
        }

        /// <summary>
        /// Replaces what is selected, a cell or whole entries, with the value and selects it.
        /// </summary>
        public new string Text
        {
            get { return base.Text; }
            set
            {
                if (Table != null && Row > 0 && Column > 0)
                {
                    Table.Cells[Row - 1][Column - 1] = value;
                    return;
                }
                Doc.Nodes.RemoveRange(Start, End - Start);
                End = Start;
                InsertAfter(value);
            }
        }

        /// <summary>
        /// 0 leaves an insertion point after the selection, 1 before it.
        /// </summary>
        public void Collapse(ref object Direction)
        {
            int at = Convert.ToInt32(Direction) == 1 ? Start : End;
            Set(at, at);
        }

        public void InsertAfter(string Text)
        {
            List<string> lines = Lines(Text);
            Doc.Nodes.InsertRange(End, lines);
            Set(Start, End + lines.Count);
        }

        /// <summary>
        /// Down one row within a table, else to the next entry, else to the end of the document.
        /// </summary>
        public void MoveDown(object Unit = null, object Count = null, object Extend = null)
        {
            // Unit, Count and Extend are ignored, so this moves one step and never extends, where
            // Word moves Count units and extends the selection when asked.
            if (Table != null && Row > 0 && Row < Table.Cells.Count)
                Set(Start, End, Table, Row + 1);
            else if (End < Doc.Nodes.Count)
                Set(End, End + 1, Doc.Nodes[End] as Table);
            else
                Set(End, End);
        }

        /// <summary>
        /// A row per line and a cell per separator (a tab when none is given). Text directly after a
        /// table joins it: its rows are appended to that table, which is returned and selected.
        /// </summary>
        public Table ConvertToTable(object Separator = null, object NumRows = null, object NumColumns = null,
            object InitialColumnWidth = null, object Format = null, object ApplyBorders = null, object ApplyShading = null,
            object ApplyFont = null, object ApplyColor = null, object ApplyHeadingRows = null, object ApplyLastRow = null,
            object ApplyFirstColumn = null, object ApplyLastColumn = null, object AutoFit = null,
            object AutoFitBehavior = null, object DefaultTableBehavior = null)
        {
            string separator = Separator as string ?? "\t";
            List<List<string>> rows = Lines(Text).Select(line => line.Split(new string[] { separator }, StringSplitOptions.None).ToList()).ToList();

            Doc.Nodes.RemoveRange(Start, End - Start);
            Table table = Start > 0 ? Doc.Nodes[Start - 1] as Table : null;
            if (table == null)
            {
                table = new Table(Doc);
                Doc.Nodes.Insert(Start, table);
            }
            else
                Start--;
            table.Cells.AddRange(rows);
            table.Format = Format ?? table.Format;
            Set(Start, Start + 1, table);
            return table;
        }

        public Table ConvertToTable(ref object Separator, ref object NumRows, ref object NumColumns,
            ref object InitialColumnWidth, ref object Format, ref object ApplyBorders, ref object ApplyShading,
            ref object ApplyFont, ref object ApplyColor, ref object ApplyHeadingRows, ref object ApplyLastRow,
            ref object ApplyFirstColumn, ref object ApplyLastColumn, ref object AutoFit,
            ref object AutoFitBehavior, ref object DefaultTableBehavior)
        {
            return ConvertToTable(Separator, NumRows, NumColumns, InitialColumnWidth, Format, ApplyBorders, ApplyShading,
                ApplyFont, ApplyColor, ApplyHeadingRows, ApplyLastRow, ApplyFirstColumn, ApplyLastColumn, AutoFit,
                AutoFitBehavior, DefaultTableBehavior);
        }

        /// <summary>
        /// Splits at \r\n, \r or \n; a trailing break adds no line.
        /// </summary>
        private static List<string> Lines(string text)
        {
            List<string> lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n').ToList();
            if (lines.Count > 1 && lines[lines.Count - 1] == "")
                lines.RemoveAt(lines.Count - 1);
            return lines;
        }
    }

    public class Field
    {
        private _Document _doc;
        internal string CodeText;

        internal Field(_Document doc, string code)
        {
            _doc = doc;
            CodeText = code;
        }

        public Range Code
        {
            get { return _doc.Span(this); }
        }

        public void Select()
        {
            Code.Select();
        }

        public override string ToString()
        {
            return "{ " + CodeText + " }";
        }
    }

    public class Fields : IEnumerable
    {
        private _Document _doc;

        internal Fields(_Document doc)
        {
            _doc = doc;
        }

        public Field Add(Range Range, ref object Text, ref object PreserveFormatting)
        {
            Field field = new Field(_doc, Text.ToString());
            _doc.Nodes.RemoveRange(Range.Start, Range.End - Range.Start);
            _doc.Nodes.Insert(Range.Start, field);
            return field;
        }

        /// <summary>
        /// Fields in document order, each found afresh after the last one given (or where it stood,
        /// if it was replaced), so fields added or removed meanwhile don't break the enumeration.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            Field last = null;
            int at = 0;
            while (true)
            {
                int from = _doc.Nodes.Contains(last) ? _doc.Nodes.IndexOf(last) + 1 : at;
                last = _doc.Nodes.Skip(from).OfType<Field>().FirstOrDefault();
                if (last == null)
                    yield break;
                at = _doc.Nodes.IndexOf(last);
                yield return last;
            }
        }
    }

    public class Table
    {
        private _Document _doc;
        internal List<List<string>> Cells = new List<List<string>>();
        internal object Format;
        internal int HeadingFormat;
        internal WdAutoFitBehavior FitBehavior;

        internal Table(_Document doc)
        {
            _doc = doc;
        }

        public Borders Borders { get; } = new Borders();

        public Rows Rows
        {
            get { return new Rows(this); }
        }

        public Columns Columns
        {
            get { return new Columns(this); }
        }

        public Cell Cell(int Row, int Column)
        {
            return new Cell(this, Row, Column);
        }

        public void AutoFormat(object Format = null, object ApplyBorders = null, object ApplyShading = null, object ApplyFont = null,
            object ApplyColor = null, object ApplyHeadingRows = null, object ApplyLastRow = null, object ApplyFirstColumn = null,
            object ApplyLastColumn = null, object AutoFit = null)
        {
            this.Format = Format;
        }

        public void AutoFormat(ref object Format, ref object ApplyBorders, ref object ApplyShading, ref object ApplyFont,
            ref object ApplyColor, ref object ApplyHeadingRows, ref object ApplyLastRow, ref object ApplyFirstColumn,
            ref object ApplyLastColumn, ref object AutoFit)
        {
            this.Format = Format;
        }

        public void AutoFitBehavior(WdAutoFitBehavior Behavior)
        {
            FitBehavior = Behavior;
        }

        public void Select()
        {
            Select(0, 0);
        }

        internal void Select(int row, int column)
        {
            int at = _doc.Nodes.IndexOf(this);
            _doc.Selection.Set(at, at + 1, this, row, column);
        }

        public override string ToString()
        {
            return string.Join("\n", Cells.Select(row => string.Join("\t", row)));
        }
    }

    public class Rows
    {
        private Table _table;

        internal Rows(Table table)
        {
            _table = table;
        }

        public int Count
        {
            get { return _table.Cells.Count; }
        }

        public int HeadingFormat
        {
            // One value for the whole table, where Word keeps HeadingFormat for each row.
            get { return _table.HeadingFormat; }
            set { _table.HeadingFormat = value; }
        }

        public Row this[int index]
        {
            get { return new Row(_table, index); }
        }
    }

    public class Row
    {
        private Table _table;
        private int _index;

        internal Row(Table table, int index)
        {
            _table = table;
            _index = index;
        }

        public IEnumerable<Cell> Cells
        {
            get { return Enumerable.Range(1, _table.Cells[_index - 1].Count).Select(column => _table.Cell(_index, column)); }
        }

        public void Select()
        {
            _table.Select(_index, 0);
        }
    }

    public class Cell
    {
        private Table _table;
        private int _row;
        private int _column;

        internal Cell(Table table, int row, int column)
        {
            _table = table;
            _row = row;
            _column = column;
        }

        public void Select()
        {
            _table.Select(_row, _column);
        }
    }

    public class Columns : IEnumerable
    {
        private Table _table;

        internal Columns(Table table)
        {
            _table = table;
        }

        public Column this[int index]
        {
            get { return new Column(_table, index); }
        }

        public IEnumerator GetEnumerator()
        {
            int count = _table.Cells.Max(row => row.Count);
            return Enumerable.Range(1, count).Select(index => this[index]).GetEnumerator();
        }
    }

    public class Column
    {
        private Table _table;

        internal Column(Table table, int index)
        {
            _table = table;
            Index = index;
        }

        public int Index { get; }

        public void Select()
        {
            _table.Select(0, Index);
        }
    }

    public class Font
    {
        public string Name { get; set; }
        public float Size { get; set; }
        public int Bold { get; set; }
        public WdColor Color { get; set; }
    }

    public class Shading
    {
        public WdTextureIndex Texture { get; set; }
        public WdColor ForegroundPatternColor { get; set; }
        public WdColor BackgroundPatternColor { get; set; }
    }

    public class ParagraphFormat
    {
        public WdParagraphAlignment Alignment { get; set; }
    }

    public class Border
    {
        public WdLineStyle LineStyle { get; set; }
        public WdLineWidth LineWidth { get; set; }
    }

    public class Borders
    {
        private Dictionary<WdBorderType, Border> _borders = new Dictionary<WdBorderType, Border>();

        public Border this[WdBorderType index]
        {
            get
            {
                if (!_borders.ContainsKey(index))
                    _borders[index] = new Border();
                return _borders[index];
            }
        }
    }

    public class PageSetup
    {
        public WdOrientation Orientation { get; set; }
        public float LeftMargin { get; set; }
        public float TopMargin { get; set; }
        public float BottomMargin { get; set; }
        public float RightMargin { get; set; }
    }

    public class Paragraphs
    {
        public TabStops TabStops { get; } = new TabStops();
    }

    public class TabStops
    {
        internal List<float> Positions = new List<float>();

        public void Add(float Position, ref object Alignment, ref object Leader)
        {
            // Only the position is kept; Word also gives the stop the alignment and leader passed
            // in.
            Positions.Add(Position);
        }
    }
}
