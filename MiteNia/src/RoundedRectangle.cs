/*
 * Builds GraphicsPath outlines for rectangles whose corners can each be rounded or square, and
 * draws or fills them on a Graphics object. Every Draw and Fill overload funnels into the float
 * overload with an explicit filter. That overload asks GenerateRoundedRectangle for the path,
 * turns on anti-aliasing only for the single draw or fill call, then restores the previous
 * smoothing mode and disposes the path. GenerateRoundedRectangle returns a plain rectangle when
 * nothing is to be rounded, and hands off to GenerateCapsule when the radius is too large for two
 * arcs to fit along the shorter side.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MiteNia
{
    /// <summary>
    /// Extension Methods on Graphics Class to Draw Rounded Rectangles 
    /// </summary>
    internal static class RoundedRectangle
    {
        /// <summary>
        /// Traces the outline clockwise from the top-left corner, moving one diameter-sized arc box
        /// to each corner in turn. Corners whose bit is set in filter get a quarter arc. The other
        /// corners get two straight lines along the box edges that meet in a square corner.
        /// Segments in one figure are joined automatically, so the straight edges between corners
        /// need no lines of their own.
        /// </summary>
        public static GraphicsPath GenerateRoundedRectangle(this Graphics graphics, RectangleF rectangle, float radius, RectangleEdgeFilter filter)
        {
            float diameter;
            GraphicsPath path = new GraphicsPath();

            // A non-positive radius or an empty filter gives the closed rectangle itself. A radius
            // of at least half the shorter side cannot fit two arcs, so the capsule is used
            // instead; for example, any radius of 20 or more on a 100 by 40 rectangle.
            if (radius <= 0.0F || filter == RectangleEdgeFilter.None)
            {
                path.AddRectangle(rectangle);
                path.CloseFigure();
                return path;
            }
            else if (radius >= (Math.Min(rectangle.Width, rectangle.Height) / 2.0))
                return GenerateCapsule(graphics, rectangle);

            // Example: a 100 by 40 rectangle at the origin with radius 10 gives a 20 by 20 arc box
            // starting at (0,0). The box is later moved to X 80 and Y 20 for the right and bottom
            // corners.
            diameter = radius * 2.0F;
            SizeF sizeF = new SizeF(diameter, diameter);
            RectangleF arc = new RectangleF(rectangle.Location, sizeF);

            // The top-left arc sweeps 90 degrees, from 180 on the left edge to 270 on the top
            // edge.
            if ((RectangleEdgeFilter.TopLeft & filter) == RectangleEdgeFilter.TopLeft)
                path.AddArc(arc, 180, 90);
            else
            {
                path.AddLine(arc.X, arc.Y + arc.Height, arc.X, arc.Y);
                path.AddLine(arc.X, arc.Y, arc.X + arc.Width, arc.Y);
            }

            // Only X changes here, so the box sits in the top-right corner while Y stays at the
            // top.
            arc.X = rectangle.Right - diameter;
            if ((RectangleEdgeFilter.TopRight & filter) == RectangleEdgeFilter.TopRight)
                path.AddArc(arc, 270, 90);
            else
            {
                path.AddLine(arc.X, arc.Y, arc.X + arc.Width, arc.Y);
                path.AddLine(arc.X + arc.Width, arc.Y + arc.Height, arc.X + arc.Width, arc.Y);
            }

            // Keeping the X from the top-right step puts the box in the bottom-right corner.
            arc.Y = rectangle.Bottom - diameter;
            if ((RectangleEdgeFilter.BottomRight & filter) == RectangleEdgeFilter.BottomRight)
                path.AddArc(arc, 0, 90);
            else
            {
                path.AddLine(arc.X + arc.Width, arc.Y, arc.X + arc.Width, arc.Y + arc.Height);
                path.AddLine(arc.X, arc.Y + arc.Height, arc.X + arc.Width, arc.Y + arc.Height);
            }

            // Keeping the bottom Y and returning X to the left edge places the box in the
            // bottom-left corner, the last of the four.
            arc.X = rectangle.Left;
            if ((RectangleEdgeFilter.BottomLeft & filter) == RectangleEdgeFilter.BottomLeft)
                path.AddArc(arc, 90, 90);
            else
            {
                path.AddLine(arc.X + arc.Width, arc.Y + arc.Height, arc.X, arc.Y + arc.Height);
                path.AddLine(arc.X, arc.Y + arc.Height, arc.X, arc.Y);
            }

            // Closing the figure draws the left edge from the bottom-left corner back to the
            // top-left start.
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Produces a stadium shape whose two ends are half circles with a diameter equal to the
        /// shorter side, or an ellipse filling the rectangle when the sides are equal.
        /// </summary>
        private static GraphicsPath GenerateCapsule(this Graphics graphics, RectangleF rectangle)
        {
            float diameter;
            RectangleF arc;
            GraphicsPath path = new GraphicsPath();

            try
            {
                // Wider than tall: the left half circle sweeps 180 degrees starting at 90, down at
                // the bottom and round the left side. The right half circle starts at 270 and runs
                // round the right side. For example, a 100 by 40 rectangle uses 40-wide boxes at X
                // 0 and X 60.
                if (rectangle.Width > rectangle.Height)
                {
                    diameter = rectangle.Height;
                    SizeF sizeF = new SizeF(diameter, diameter);
                    arc = new RectangleF(rectangle.Location, sizeF);

                    path.AddArc(arc, 90, 180);
                    arc.X = rectangle.Right - diameter;
                    path.AddArc(arc, 270, 180);
                }
                else if (rectangle.Width < rectangle.Height)
                {
                    // Taller than wide: the top half circle runs from 180 over the top and the
                    // bottom one from 0 under the bottom, with the box moved down to Bottom minus
                    // the width.
                    diameter = rectangle.Width;
                    SizeF sizeF = new SizeF(diameter, diameter);
                    arc = new RectangleF(rectangle.Location, sizeF);

                    path.AddArc(arc, 180, 180);
                    arc.Y = rectangle.Bottom - diameter;
                    path.AddArc(arc, 0, 180);
                }
                else
                    path.AddEllipse(rectangle);
            }
            catch
            {
                // Any exception while adding the arcs falls back to an ellipse filling the
                // rectangle.
                path.AddEllipse(rectangle);
            }
            finally
            {
                // The figure is closed in every case, which draws the straight side joining the
                // end of the second arc back to the start of the first.
                path.CloseFigure();
            }

            return path;
        }

        #region DrawRoundedRectangle
        /// <summary>
        /// Core draw overload. The path is built for each call and disposed afterwards, and
        /// anti-aliasing is applied only around DrawPath, with the caller's smoothing mode put back
        /// afterwards.
        /// </summary>
        public static void DrawRoundedRectangle(this Graphics graphics, Pen pen, float x, float y, float width, float height, float radius, RectangleEdgeFilter filter)
        {
            RectangleF rectangle = new RectangleF(x, y, width, height);
            GraphicsPath path = GenerateRoundedRectangle(graphics, rectangle, radius, filter);
            SmoothingMode old = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.DrawPath(pen, path);
            graphics.SmoothingMode = old;
            path.Dispose();
        }

        /// <summary>
        /// Overloads without a filter argument pass RectangleEdgeFilter.All.
        /// </summary>
        public static void DrawRoundedRectangle(this Graphics graphics, Pen pen, float x, float y, float width, float height, float radius)
        {
            DrawRoundedRectangle(graphics, pen, x, y, width, height, radius, RectangleEdgeFilter.All);
        }

        /// <summary>
        /// Integer coordinates are widened to float with Convert.ToSingle before the shared float
        /// path runs.
        /// </summary>
        public static void DrawRoundedRectangle(this Graphics graphics, Pen pen, int x, int y, int width, int height, int radius)
        {
            DrawRoundedRectangle(graphics, pen, Convert.ToSingle(x), Convert.ToSingle(y), Convert.ToSingle(width), Convert.ToSingle(height), Convert.ToSingle(radius));
        }

        /// <summary>
        /// The int fields of Rectangle and the int radius match the eight-argument float overload
        /// through implicit conversion to float.
        /// </summary>
        public static void DrawRoundedRectangle(this Graphics graphics, Pen pen, Rectangle rectangle, int radius, RectangleEdgeFilter filter)
        {
            DrawRoundedRectangle(graphics, pen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, radius, filter);
        }

        public static void DrawRoundedRectangle(this Graphics graphics, Pen pen, Rectangle rectangle, int radius)
        {
            DrawRoundedRectangle(graphics, pen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, radius, RectangleEdgeFilter.All);
        }

        /// <summary>
        /// RectangleF overloads still take an int radius, which is widened to float by the call.
        /// </summary>
        public static void DrawRoundedRectangle(this Graphics graphics, Pen pen, RectangleF rectangle, int radius, RectangleEdgeFilter filter)
        {
            DrawRoundedRectangle(graphics, pen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, radius, filter);
        }

        public static void DrawRoundedRectangle(this Graphics graphics, Pen pen, RectangleF rectangle, int radius)
        {
            DrawRoundedRectangle(graphics, pen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, radius, RectangleEdgeFilter.All);
        }
        #endregion

        #region FillRoundedRectangle
        /// <summary>
        /// Core fill overload. It mirrors the draw path but calls FillPath with the brush, under
        /// the same temporary anti-aliasing and path disposal.
        /// </summary>
        public static void FillRoundedRectangle(this Graphics graphics, Brush brush, float x, float y, float width, float height, float radius, RectangleEdgeFilter filter)
        {
            RectangleF rectangle = new RectangleF(x, y, width, height);
            GraphicsPath path = GenerateRoundedRectangle(graphics, rectangle, radius, filter);
            SmoothingMode old = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.FillPath(brush, path);
            graphics.SmoothingMode = old;
            path.Dispose();
        }

        public static void FillRoundedRectangle(this Graphics graphics, Brush brush, float x, float y, float width, float height, float radius)
        {
            FillRoundedRectangle(graphics, brush, x, y, width, height, radius, RectangleEdgeFilter.All);
        }

        /// <summary>
        /// Integer arguments are converted to float and routed to the overload that supplies
        /// RectangleEdgeFilter.All.
        /// </summary>
        public static void FillRoundedRectangle(this Graphics graphics, Brush brush, int x, int y, int width, int height, int radius)
        {
            FillRoundedRectangle(graphics, brush, Convert.ToSingle(x), Convert.ToSingle(y), Convert.ToSingle(width), Convert.ToSingle(height), Convert.ToSingle(radius));
        }

        public static void FillRoundedRectangle(this Graphics graphics, Brush brush, Rectangle rectangle, int radius, RectangleEdgeFilter filter)
        {
            FillRoundedRectangle(graphics, brush, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, radius, filter);
        }

        public static void FillRoundedRectangle(this Graphics graphics, Brush brush, Rectangle rectangle, int radius)
        {
            FillRoundedRectangle(graphics, brush, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, radius, RectangleEdgeFilter.All);
        }

        public static void FillRoundedRectangle(this Graphics graphics, Brush brush, RectangleF rectangle, int radius, RectangleEdgeFilter filter)
        {
            FillRoundedRectangle(graphics, brush, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, radius, filter);
        }

        public static void FillRoundedRectangle(this Graphics graphics, Brush brush, RectangleF rectangle, int radius)
        {
            FillRoundedRectangle(graphics, brush, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, radius, RectangleEdgeFilter.All);
        } 
        #endregion
    }
}
