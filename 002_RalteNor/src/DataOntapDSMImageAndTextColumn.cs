using System.Drawing;
using System.Windows.Forms;

namespace RalteNor
{
    /// <summary>
    /// Text box column whose cells can show an icon to the left of the text,
    /// used to indicate to the user that certain disk paths are in trouble.
    /// </summary>
    public class DataOntapDSMImageAndTextColumn : DataGridViewTextBoxColumn
    {
        private Image imageValue;
        private Size imageSize;

        /// <summary>
        /// DataGridView builds new cells by cloning CellTemplate, so every cell in this column
        /// becomes a TextAndImageCell.
        /// </summary>
        public DataOntapDSMImageAndTextColumn()
            : base()
        {
            // Make sure that the cell template is a text and image cell
            CellTemplate = new TextAndImageCell();
        }

        /// <summary>
        /// DataGridView copies columns through Clone, so the image fields must be copied here or
        /// the copy loses its icon.
        /// </summary>
        public override object Clone()
        {
            DataOntapDSMImageAndTextColumn clone = (DataOntapDSMImageAndTextColumn)base.Clone();
            clone.imageValue = this.imageValue;
            clone.imageSize = this.imageSize;
            return clone;
        }

        public Image Image
        {
            get
            {
                return this.imageValue;
            }
            set
            {
                // Null clears the image, and the text moves back to the left edge.
                if (this.Image != value)
                {
                    this.imageValue = value;
                    this.imageSize = value == null ? Size.Empty : value.Size;
                    if (this.InheritedStyle != null)
                    {
                        Padding inheritedPadding = this.InheritedStyle.Padding;
                        // The left padding is widened to the image width so the text starts to the
                        // right of the icon.
                        this.DefaultCellStyle.Padding = new Padding(this.imageSize.Width,
                            inheritedPadding.Top, inheritedPadding.Right, inheritedPadding.Bottom);
                    }
                }
            }
        }

        private TextAndImageCell TextAndImageCellTemplate
        {
            get
            {
                return this.CellTemplate as TextAndImageCell;
            }
        }

        internal Size ImageSize
        {
            get
            {
                return this.imageSize;
            }
        }
    }

    public class TextAndImageCell : DataGridViewTextBoxCell
    {
        private Image imageValue;
        private Size imageSize;

        /// <summary>
        /// Clone must copy the per-cell image, because grids create cells by cloning the template.
        /// </summary>
        public override object Clone()
        {
            TextAndImageCell clone = (TextAndImageCell)base.Clone();
            clone.imageValue = this.imageValue;
            clone.imageSize = this.imageSize;
            return clone;
        }

        // Return the image to be drawn.
        public Image Image
        {
            get
            {
                // A cell's own image takes priority. Otherwise it falls back to the image of its
                // owning column.
                if (this.OwningColumn == null || this.OwningTextAndImageColumn == null)
                {
                    return this.imageValue;
                }
                else
                {
                    return this.imageValue ?? this.OwningTextAndImageColumn.Image;
                }
            }
            set
            {
                if (this.imageValue != value)
                {
                    this.imageValue = value;
                    // Null clears the cell's own image, and the padding then fits the column's
                    // image, if any. InheritedStyle needs the cell to be attached to a grid.
                    this.imageSize = this.Image == null ? Size.Empty : this.Image.Size;
                    Padding inheritedPadding = this.InheritedStyle.Padding;
                    this.Style.Padding = new Padding(this.imageSize.Width,
                        inheritedPadding.Top, inheritedPadding.Right, inheritedPadding.Bottom);
                }
            }
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
                                      DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
                                      DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
                                      DataGridViewPaintParts paintParts)
        {
            // Paint the base content
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState,
                       value, formattedValue, errorText, cellStyle,
                       advancedBorderStyle, paintParts);

            // The image is drawn after the base content so it appears on top. The container and
            // SetClip keep the clip change from affecting later painting.
            if (this.Image != null)
            {
                //// Draw the image clipped to the cell.
                System.Drawing.Drawing2D.GraphicsContainer container = graphics.BeginContainer();
                graphics.SetClip(cellBounds);
                // The icon is always drawn at 16x16 in the top-left corner, whatever the padding.
                // Larger images are clipped, not scaled.
                Rectangle newrec = new Rectangle(cellBounds.X , cellBounds.Y , 16, 16);
                graphics.DrawImageUnscaledAndClipped(this.Image, newrec);
                graphics.EndContainer(container);
            }
        }

        private DataOntapDSMImageAndTextColumn OwningTextAndImageColumn
        {
            get
            {
                return this.OwningColumn as DataOntapDSMImageAndTextColumn;
            }
        }
    }
}
