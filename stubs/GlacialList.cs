// Stand-in for the third-party GlacialList list control (not to be had here): a list with a
// header and rows, whose cells show text or host a control that moves with its row, and a click
// selects a row. The designer's other settings are plain properties.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GlacialComponents.Controls
{
    public enum GLGridLines { glglNone, gridNone = glglNone }
    public enum GLGridLineStyles { glgridDot, gridDot = glgridDot }
    public enum GLGridTypes { gltypeNone, gtItemsOnly }
    public enum GLHeaderStyles { glheaderFlat, hstNormal }
    public enum ColumnSortState { None, Descending }

    public class GLColumn
    {
        public ArrayList ActiveControlItems { get; set; }
        public bool CheckBoxes { get; set; }
        public int ImageIndex { get; set; }
        public ColumnSortState LastSortState { get; set; }
        public string Name { get; set; }
        public GlacialList Parent { get; set; }
        public string Text { get; set; }
        public ContentAlignment TextAlignment { get; set; }
        public int Width { get; set; }
    }

    public class GLSubItem
    {
        private Control control;
        internal GLItem Item;

        public string Text { get; set; }
        public Color BackColor { get; set; }

        /// <summary>A control shown inside this cell.</summary>
        public Control Control
        {
            get { return control; }
            set
            {
                control = value;
                if (Item.List != null)
                    Item.List.Refresh();
            }
        }
    }

    public class GLItem
    {
        internal GlacialList List;
        public List<GLSubItem> SubItems = new List<GLSubItem>();

        internal GLItem(GlacialList list, int columns)
        {
            List = list;
            for (int i = 0; i < columns; i++)
                SubItems.Add(new GLSubItem { Item = this });
        }
    }

    public class GLColumnCollection : List<GLColumn>
    {
    }

    public class GLItemCollection
    {
        private readonly GlacialList list;
        private readonly List<GLItem> items = new List<GLItem>();

        internal GLItemCollection(GlacialList list)
        {
            this.list = list;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public GLItem this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        /// <summary>Adds a row with the text in its first column.</summary>
        public GLItem Add(string text)
        {
            GLItem item = new GLItem(list, list.Columns.Count);
            item.SubItems[0].Text = text;
            items.Add(item);
            list.Refresh();
            return item;
        }

        /// <summary>-1 when the item is not in the list.</summary>
        public int FindItemIndex(GLItem item)
        {
            return items.IndexOf(item);
        }

        public void Clear()
        {
            foreach (GLItem item in items)
            {
                item.List = null;
                foreach (GLSubItem sub in item.SubItems)
                    if (sub.Control != null)
                        list.Controls.Remove(sub.Control);
            }
            items.Clear();
            list.SelectedItems.Clear();
            list.Refresh();
        }
    }

    public class GlacialList : Control
    {
        private readonly GLColumnCollection columns = new GLColumnCollection();
        private readonly GLItemCollection items;
        private readonly ArrayList selectedItems = new ArrayList();

        public GlacialList()
        {
            items = new GLItemCollection(this);
            DoubleBuffered = true;
            HeaderHeight = 22;
            ItemHeight = 22;
            HeaderVisible = true;
            Selectable = true;
            SelectionColor = SystemColors.Highlight;
            SelectedTextColor = SystemColors.HighlightText;
        }

        public GLColumnCollection Columns
        {
            get { return columns; }
        }

        public GLItemCollection Items
        {
            get { return items; }
        }

        public ArrayList SelectedItems
        {
            get { return selectedItems; }
        }

        public bool AllowColumnResize { get; set; }
        public bool AllowMultiselect { get; set; }
        public Color AlternateBackground { get; set; }
        public bool AlternatingColors { get; set; }
        public bool AutoHeight { get; set; }
        public GLItem FocusedItem { get; set; }
        public bool FullRowSelect { get; set; }
        public Color GridColor { get; set; }
        public GLGridLines GridLines { get; set; }
        public GLGridLineStyles GridLineStyle { get; set; }
        public GLGridTypes GridTypes { get; set; }
        public int HeaderHeight { get; set; }
        public GLHeaderStyles HeaderStyle { get; set; }
        public bool HeaderVisible { get; set; }
        public bool HeaderWordWrap { get; set; }
        public int HotColumnIndex { get; set; }
        public bool HotColumnTracking { get; set; }
        public int HotItemIndex { get; set; }
        public bool HotItemTracking { get; set; }
        public Color HotTrackingColor { get; set; }
        public ImageList ImageList { get; set; }
        public int ItemHeight { get; set; }
        public bool ItemWordWrap { get; set; }
        public int MaxHeight { get; set; }
        public bool Selectable { get; set; }
        public Color SelectedTextColor { get; set; }
        public Color SelectionColor { get; set; }
        public bool ShowBorder { get; set; }
        public bool ShowFocusRect { get; set; }
        public int SortIndex { get; set; }
        public bool Sorting { get; set; }
        public Color SuperFlatHeaderColor { get; set; }

        /// <summary>Lays the rows out again, moving each hosted control into its cell.</summary>
        public override void Refresh()
        {
            for (int row = 0; row < items.Count; row++)
            {
                for (int col = 0; col < columns.Count; col++)
                {
                    Control control = items[row].SubItems[col].Control;
                    if (control == null)
                        continue;
                    Rectangle cell = CellBounds(row, col);
                    cell.Inflate(-1, -1);
                    control.Bounds = cell;
                    if (control.Parent != this)
                        Controls.Add(control);
                }
            }
            base.Refresh();
        }

        private int RowsTop
        {
            get { return HeaderVisible ? HeaderHeight : 0; }
        }

        private Rectangle CellBounds(int row, int col)
        {
            int x = 0;
            for (int i = 0; i < col; i++)
                x += columns[i].Width;
            return new Rectangle(x, RowsTop + row * ItemHeight, columns[col].Width, ItemHeight);
        }

        /// <summary>
        /// A click always replaces the selection with the single row under it, whatever
        /// AllowMultiselect says, unlike GlacialList, which keeps several rows selected when
        /// multiselect is allowed.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int row = (e.Y - RowsTop) / ItemHeight;
            if (Selectable && e.Y >= RowsTop && row < items.Count)
            {
                selectedItems.Clear();
                selectedItems.Add(items[row]);
                Invalidate();
            }
        }

        /// <summary>
        /// Only headers, cell back colours, cell text, the selection and the border are drawn.
        /// GridLines and AlternatingColors have no effect in this stub, unlike GlacialList, which
        /// draws grid lines and alternating row colours when they are set.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            if (HeaderVisible)
            {
                for (int col = 0; col < columns.Count; col++)
                {
                    Rectangle cell = CellBounds(0, col);
                    cell.Y = 0;
                    cell.Height = HeaderHeight;
                    ControlPaint.DrawButton(g, cell, ButtonState.Normal);
                    TextRenderer.DrawText(g, columns[col].Text, Font, cell, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
                }
            }
            for (int row = 0; row < items.Count; row++)
            {
                bool selected = selectedItems.Contains(items[row]);
                for (int col = 0; col < columns.Count; col++)
                {
                    GLSubItem sub = items[row].SubItems[col];
                    Rectangle cell = CellBounds(row, col);
                    Color back = selected ? SelectionColor : sub.BackColor.IsEmpty ? BackColor : sub.BackColor;
                    using (SolidBrush brush = new SolidBrush(back))
                        g.FillRectangle(brush, cell);
                    if (sub.Control == null && sub.Text != null)
                        TextRenderer.DrawText(g, sub.Text, Font, cell, selected ? SelectedTextColor : ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
                }
            }
            if (ShowBorder)
                ControlPaint.DrawBorder3D(g, ClientRectangle, Border3DStyle.Sunken);
        }
    }
}
