/*
 * Describes a grid's columns as pairs of property name and header, and builds DataGridView columns
 * from them, with a check box column for each bool property and a text column for any other. After
 * each row paints, the grid asks two optional handlers for a state index and an overlay index for
 * that row. It then draws the matching image from StateImages near the row's left edge.
 */
namespace Quaretix.InShop.Designer.GUI.Components
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Quaretix.InShop.Designer.Images;

    public class ColumnDefinition
    {
        public ColumnDefinition(string propertyName, string headerText)
        {
            PropertyName = propertyName;
            HeaderText = headerText;
        }

        public string PropertyName { get; private set; }

        public string HeaderText { get; private set; }

        public bool MassReplaceDisabled { get; set; }

        public override string ToString()
        {
            // Lets a ColumnDefinition show its header text when it is placed in a ComboBox, as the
            // filter toolbar's column list does.
            return HeaderText;
        }
    }

    public class GridDefinition
    {
        public GridDefinition(Type itemType, params ColumnDefinition[] columns)
        {
            ItemType = itemType;
            Columns = columns;
        }

        public Type ItemType { get; private set; }

        public ColumnDefinition[] Columns { get; private set; }
    }

    public class PaintCellStateBitmapEventArgs : EventArgs
    {
        public PaintCellStateBitmapEventArgs(int rowID)
        {
            RowID = rowID;
            State = -1;
        }

        public int RowID { get; private set; }

        // -1 draws nothing.
        public int State { get; set; }
    }

    public class AVDataGrid : DataGridView
    {
        private GridDefinition gridDefinition;

        /// <summary>
        /// Raised once per painted row to learn which state image, if any, to draw.
        /// </summary>
        public event EventHandler<PaintCellStateBitmapEventArgs> OnPaintCellStateBitmap;

        public event EventHandler<PaintCellStateBitmapEventArgs> OnPaintCellOverlayBitmap;

        public GridDefinition GridDefinition
        {
            get { return gridDefinition; }
            set
            {
                gridDefinition = value;
                Columns.Clear();
                foreach (ColumnDefinition definition in value.Columns)
                {
                    // The property is looked up on ItemType by name, so each PropertyName must
                    // name a public property of that type.
                    DataGridViewColumn column = value.ItemType.GetProperty(definition.PropertyName).PropertyType == typeof(bool) ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
                    // DataPropertyName is what BaseCodebook later reads to fetch each cell value
                    // from the item by reflection.
                    column.DataPropertyName = definition.PropertyName;
                    column.HeaderText = definition.HeaderText;
                    Columns.Add(column);
                }
            }
        }

        protected override void OnRowPostPaint(DataGridViewRowPostPaintEventArgs e)
        {
            base.OnRowPostPaint(e);
            // The state image is drawn 4 pixels in from the row's left and the overlay 14 pixels
            // in, each centred vertically: a 16-pixel image in a 22-pixel row starts 3 pixels
            // below the top.
            PaintStateBitmap(OnPaintCellStateBitmap, StateImages.RowState, e, 4);
            PaintStateBitmap(OnPaintCellOverlayBitmap, StateImages.Overlay, e, 14);
        }

        private void PaintStateBitmap(EventHandler<PaintCellStateBitmapEventArgs> handler, Image[] images, DataGridViewRowPostPaintEventArgs e, int left)
        {
            // A new args object is made for each call, so with no handler attached nothing is
            // drawn.
            PaintCellStateBitmapEventArgs args = new PaintCellStateBitmapEventArgs(e.RowIndex);
            if (handler != null) handler(this, args);
            // State is used directly as an index into images, so a handler must keep it below the
            // array's length.
            if (args.State > -1) e.Graphics.DrawImage(images[args.State], e.RowBounds.Left + left, e.RowBounds.Top + (e.RowBounds.Height - images[args.State].Height) / 2);
        }
    }
}
