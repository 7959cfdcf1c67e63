/*
 * Paints every tab header itself: the TabControl raises OnDrawItem once per tab when owner drawing
 * is on, and this override fills the tab's rectangle, draws the selection bar, the icon and the
 * text inside GetTabRect. Nothing is cached; each call draws from the current selection, ImageList
 * and tab text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MiteNia
{
    /// <summary>
    /// The settings dialog's TabControl (DrawMode OwnerDrawFixed, tabs on the left): each tab is
    /// drawn here with its ImageList icon and horizontal text, the selected one on a rounded bar.
    /// </summary>
    public class SCSTabControl : TabControl
    {
        private const int TAB_RADIUS = 6;
        private const int TAB_PADDING = 4;
        /// <summary>
        /// Fill of the selected tab's bar; text on it is drawn white.
        /// </summary>
        private static readonly Color SELECTED_COLOR = ColorTranslator.FromHtml("#0089A9");

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            Rectangle bounds = GetTabRect(e.Index);
            bool isSelected = (e.Index == SelectedIndex);

            // The whole tab is cleared first, so a tab that lost the selection loses its bar.
            e.Graphics.FillRectangle(SystemBrushes.Control, bounds);
            if (isSelected) {
                using (Brush brush = new SolidBrush(SELECTED_COLOR)) {
                    // The bar is inset 2 px on every side of the tab rectangle.
                    e.Graphics.FillRoundedRectangle(brush, Rectangle.Inflate(bounds, -2, -2), TAB_RADIUS,
                        RectangleEdgeFilter.TopLeft | RectangleEdgeFilter.BottomLeft);
                }
            }

            // Content starts 8 px in; with a 16 px icon the text starts at 8 + 16 + 8 = 32 px from
            // the tab's left edge.
            int x = bounds.X + TAB_PADDING * 2;
            // Icons are picked by tab index, not by each page's ImageIndex; tabs past the image
            // count get text only. A 16 px icon in a 40 px tab sits at y + 12.
            if (ImageList != null && e.Index < ImageList.Images.Count) {
                Image image = ImageList.Images[e.Index];
                e.Graphics.DrawImage(image, x, bounds.Y + (bounds.Height - image.Height) / 2);
                x += image.Width + TAB_PADDING * 2;
            }

            // The text takes the rest of the width; EndEllipsis shortens text that doesn't fit.
            Rectangle textBounds = new Rectangle(x, bounds.Y, bounds.Right - x, bounds.Height);
            TextRenderer.DrawText(e.Graphics, TabPages[e.Index].Text, Font, textBounds,
                isSelected ? Color.White : SystemColors.ControlText,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);

            // Calling the base afterwards still raises DrawItem for any attached handlers.
            base.OnDrawItem(e);
        }
    }
}
