using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace BrimerelValvovia.CommonCore.WpfMOLFileIO
{
    /// <summary>
    /// Converted image data
    /// </summary>
    public class StructureGeometry
    {
        private readonly PathGeometry _lineGeometry;
        private readonly PathGeometry _textGeometry;

        private struct LineEnds
        {
            public Point First;
            public Point Second;
        }

        /// <summary>
        /// Gets the image data.
        /// </summary>
        /// <value>
        /// The image data combining text and lines.
        /// </value>
        public PathGeometry ImageData
        {
            get
            {
                PathGeometry all = new PathGeometry();
                all.AddGeometry(_textGeometry);
                all.AddGeometry(_lineGeometry);
                return all;
            }
        }

        /// <summary>
        /// Gets the text on the molecular structure image.
        /// </summary>
        /// <value>
        /// The text geometry.
        /// </value>
        public Geometry TextData
        {
            get { return _textGeometry; }
        }

        /// <summary>
        /// Gets the lines on the image.
        /// </summary>
        /// <value>
        /// The line geometry.
        /// </value>
        public Geometry LineData
        {
            get { return _lineGeometry; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StructureGeometry"/> class.
        /// </summary>
        /// <param name="builder">The structure data to display.</param>
        /// <param name="face">The font to use for elements.</param>
        /// <param name="textSize">The text size.</param>
        /// <param name="scaleFactor">The scale factor.</param>
        /// <param name="showHydrogens">if set to true will show hydrogens.</param>
        public StructureGeometry(MoleculeStructureBuilder builder, Typeface face, double textSize, float scaleFactor = 25f, bool showHydrogens = false)
        {
            StructureConverter converter = new StructureConverter
            {
                ScaleFactor = scaleFactor,
                ShowHydrogen = showHydrogens
            };

            // Twice the font size is passed as the character size estimate, which sets the spacing
            // of double and triple bond lines.
            StructureShape shape = converter.ConvertStructure(builder, new Size(textSize * 2, textSize * 2));

            _textGeometry = new PathGeometry();
            _lineGeometry = new PathGeometry();

            List<StructureText> textList = shape.TextList;
            // assumes lines are never over text
            List<Rect> boundsList = new List<Rect>(textList.Count);
            foreach (StructureText structureText in textList)
            {
                RenderText(face, textSize, boundsList, structureText, _textGeometry);
            }

            // finally draw the lines, which will terminate at any text boundaries they overlap. The consistent order of formats allow this to work.
            List<StructureBondLine> lines = shape.LineList;
            foreach (StructureBondLine structureBondLine in lines)
            {
                RenderLine(boundsList, _lineGeometry.Figures, structureBondLine);
            }
        }

        /// <summary>
        /// Adds the text as a formatted text string's bounds to a set of clipping regions.
        /// </summary>
        /// <param name="boundsList">The bounds list.</param>
        /// <param name="t">The formatted text.</param>
        /// <param name="textLocation">The text location.</param>
        private static void AddTextToClippingRegions(List<Rect> boundsList, FormattedText t, Point textLocation)
        {
            // Create the highlight geometry for each boundary
            Geometry highlightGeometry = t.BuildHighlightGeometry(textLocation);

            if (highlightGeometry != null)
            {
                Rect bounds = highlightGeometry.Bounds;
                boundsList.Add(bounds);
            }
        }

        /// <summary>
        /// Will clip the start of a line if it is within the rect provided.
        /// Gives some margin, otherwise things look bad because the lines can end being driven in slightly.
        /// </summary>
        /// <param name="rect">The clipping rect.</param>
        /// <param name="margin">The margin.</param>
        /// <param name="verticalDistance">The vertical distance.</param>
        /// <param name="horizontalDistance">The horizontal distance.</param>
        /// <param name="start">The start point.</param>
        /// <param name="end">The end point.</param>
        /// <returns>The clipped start point.</returns>
        private static Point TryClipStartPointLeftRight(Rect rect, int margin, double verticalDistance, double horizontalDistance, Point start, Point end)
        {
            // prepare for recomputing the line to end outside the clipping area
            // slope = (v - s) / (h - s) = (v - s) / a.
            // offset = (t or b) - s.
            // (upper limit, lower limit) = (<-x, +x)

            double slope = verticalDistance / horizontalDistance;
            double offset;
            if (end.X > start.X)
            {
                offset = rect.Right + margin - start.X; // restart right edge of the clip zone
            }
            else
            {
                offset = rect.Left - margin - start.X; // restart left edge of the clip zone
            }
            double within = offset * slope;
            double restart = start.Y + within;
            if (restart > rect.Bottom + 1)
            {
                // The horizontal offset is scaled by the same ratio, so the moved point stays on
                // the original line.
                double factor = (rect.Bottom + 1 - start.Y) / (restart - start.Y);
                offset *= factor;
                start.X += offset;
                start.Y = rect.Bottom + 1;
            }
            else if (restart < rect.Top - 1)
            {
                double factor = ((start.Y) - (rect.Top - 1)) / ((start.Y) - (restart));
                offset *= factor;
                start.X += offset;
                start.Y = rect.Top - 1;
            }
            else
            {
                start.Y += within;
                start.X += offset;
            }
            return start;
        }

        /// <summary>
        /// Will clip the end of a line if it is within the rect provided.
        /// Gives some margin, otherwise things look bad because the lines can end being driven in slightly.
        /// </summary>
        /// <param name="rect">The clipping rect.</param>
        /// <param name="margin">The margin to provide on one side of the clipping rect.</param>
        /// <param name="verticalDistance">The vertical distance.</param>
        /// <param name="horizontalDistance">The horizontal distance.</param>
        /// <param name="start">The start point.</param>
        /// <param name="end">The end point.</param>
        /// <returns>The clipped end point.</returns>
        private static Point TryClipEndPointLeftRight(Rect rect, int margin, double verticalDistance, double horizontalDistance, Point start, Point end)
        {
            // prepare for recomputing the line to end outside the clipping area
            // slope = (v - s) / (h - s) = (v - s) / a.
            // offset = (t or b) - s.
            // (upper limit, lower limit) = (<-x, +x)

            double slope = verticalDistance / horizontalDistance;
            double offset;
            // This mirrors the start-point version: the end is pushed out on the side facing the
            // start point.
            if (end.X < start.X)
            {
                offset = rect.Right + margin - end.X; // restart right edge of the clip zone
            }
            else
            {
                offset = rect.Left - margin - end.X; // restart left edge of the clip zone
            }
            double within = offset * slope;
            double restart = end.Y + within;
            if (restart > rect.Bottom + 1)
            {
                double factor = (rect.Bottom + 1 - end.Y) / (restart - end.Y);
                offset *= factor;
                end.X += offset;
                end.Y = rect.Bottom + 1;
            }
            else if (restart < rect.Top - 1)
            {
                double factor = ((end.Y) - (rect.Top - 1)) / ((end.Y) - (restart));
                offset *= factor;
                end.X += offset;
                end.Y = rect.Top - 1;
            }
            else
            {
                end.Y += within;
                end.X += offset;
            }
            return end;
        }

        /// <summary>
        /// Renders the line provided, o clipped if it lies in a region with text (and the clipping boundary list has been updated to include those lines).
        /// </summary>
        /// <param name="boundsList">The clipping regions.</param>
        /// <param name="myPathFigureCollection">The pathfigure to add this line to.</param>
        /// <param name="structureBondLine">The structure bond line to render.</param>
        private void RenderLine(List<Rect> boundsList, PathFigureCollection myPathFigureCollection,
                                StructureBondLine structureBondLine)
        {
            PathFigure myPathFigure;
            // Wedge triangles are never clipped against text; the path returns to First to close
            // the outline.
            if (structureBondLine.IsTriangle)
            {
                myPathFigure = new PathFigure
                {
                    StartPoint = structureBondLine.First,
                };

                LineSegment myLineSegment2 = new LineSegment
                {
                    Point = structureBondLine.Second
                };
                LineSegment myLineSegment3 = new LineSegment
                {
                    Point = structureBondLine.Third
                };
                LineSegment myLineSegment = new LineSegment
                {
                    Point = structureBondLine.First
                };
                myPathFigure.Segments.Add(myLineSegment2);
                myPathFigure.Segments.Add(myLineSegment3);
                myPathFigure.Segments.Add(myLineSegment);
            }
            else
            {
                LineEnds llp = ClipLine(structureBondLine, boundsList);
                myPathFigure = new PathFigure
                {
                    StartPoint = llp.First,
                };
                LineSegment myLineSegment = new LineSegment
                {
                    Point = llp.Second
                };
                myPathFigure.Segments.Add(myLineSegment);
            }

            myPathFigureCollection.Add(myPathFigure);
        }

        /// <summary>
        /// Renders the text.
        /// </summary>
        /// <param name="face">The font face to use.</param>
        /// <param name="textSize">Font size.</param>
        /// <param name="boundsList">The clipping boundary list, built up over time.</param>
        /// <param name="structureText">The text structure to render and add.</param>
        /// <param name="pathGeometry">The destination geometry to receive the text geometry.</param>
        private void RenderText(Typeface face, double textSize, List<Rect> boundsList, StructureText structureText, PathGeometry pathGeometry)
        {
            string text = structureText.Text;

            bool isVertical = false;
            double verticalOffset = 0d;
            switch (structureText.HydrogenLocation)
            {
                case HydrogenLocation.Above:
                    isVertical = true;
                    // Above and below hydrogens are drawn as a separate line shifted by about 0.92
                    // of the text height.
                    verticalOffset = -0.92;
                    break;

                case HydrogenLocation.Below:
                    isVertical = true;
                    verticalOffset = 0.92;
                    break;

                case HydrogenLocation.Left:
                    text = structureText.Hydrogen + structureText.HydrogenPostfix + text;
                    break;

                case HydrogenLocation.Right:
                case HydrogenLocation.FarRight:
                    text = text + structureText.Hydrogen + structureText.HydrogenPostfix;
                    break;

                case HydrogenLocation.None:
                    break;
            }

            Point textLocation = structureText.Location;

            FormattedText formatted = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, face, textSize, Brushes.Red, 1.0);
            double height = formatted.Height;
            double width = formatted.Width;

            double hydrogenAdjust = 0d;
            // For FarRight, the combined label is shifted right by half the width of the hydrogen
            // text, so the centred alignment stays over the atom symbol. For example, a combined
            // width of 30 and a symbol width of 10 shifts the label by 10.
            if (structureText.HydrogenLocation == HydrogenLocation.FarRight)
            {
                FormattedText formattedAtomName = new FormattedText(structureText.Text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, face, textSize, Brushes.Red, 1.0);
                double atomNameWidth = formattedAtomName.Width;
                hydrogenAdjust = (width - atomNameWidth) / 2;
            }

            // We hardcode the text rendering size and centering here
            double textY = textLocation.Y + (height * structureText.VerticalOffset);
            double textX = textLocation.X + hydrogenAdjust;
            textX = AlignX(structureText.Alignment, textX, width);
            Point textLocationVertical = new Point(textX, textY);

            // Every piece of text is added to the clipping list so that later bond lines stop
            // short of it.
            AddTextToClippingRegions(boundsList, formatted, textLocationVertical);

            // Build the geometry text
            Geometry myGeometry = formatted.BuildGeometry(textLocationVertical);
            pathGeometry.AddGeometry(myGeometry);

            string charges = structureText.Charges;
            if (!string.IsNullOrEmpty(charges))
            {
                // Charges are drawn 1.33 times larger, starting right after the main label on the
                // same top line.
                FormattedText supFormatted = new FormattedText(charges, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, face, textSize * 1.33, Brushes.Red, 1.0);
                Point supSubLoc = new Point(textX + width, textY);
                AddTextToClippingRegions(boundsList, supFormatted, supSubLoc);
                Geometry supSubGeode = supFormatted.BuildGeometry(supSubLoc);
                pathGeometry.AddGeometry(supSubGeode);
            }

            if (isVertical)
            {
                FormattedText myFormattedText = new FormattedText(structureText.Hydrogen + structureText.HydrogenPostfix, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, face, textSize, Brushes.Red, 1.0);
                double thisWidth = myFormattedText.Width;
                double textYv = textY + (verticalOffset * height);
                double azX = AlignX(structureText.Alignment, textLocation.X, thisWidth);
                Point textLocationafterFirst = new Point(azX, textYv);

                AddTextToClippingRegions(boundsList, myFormattedText, textLocationafterFirst);

                // Build the geometry text
                Geometry utgeo = myFormattedText.BuildGeometry(textLocationafterFirst);
                pathGeometry.AddGeometry(utgeo);
            }
        }

        /// <summary>
        /// Aligns the X position of the text.
        /// </summary>
        /// <param name="align">The align mode.</param>
        /// <param name="textX">The x position.</param>
        /// <param name="textWidth">Width of the text.</param>
        /// <returns>The realigned X position. Left aligned values remain unchanged.</returns>
        private static double AlignX(TextAlignment align, double textX, double textWidth)
        {
            if (align != TextAlignment.Left)
            {
                if (align == TextAlignment.Right)
                {
                    textX -= textWidth;
                }
                else
                {
                    textX -= textWidth / 2;
                }
            }
            return textX;
        }

        /// <summary>
        /// Clips the line, if necessary.
        /// </summary>
        /// <param name="structureBondLine">The structure bond line.</param>
        /// <param name="boundsList">The clipping bounds, other than the edges of the page.</param>
        /// <returns>The possibly clipped line</returns>
        private LineEnds ClipLine(StructureBondLine structureBondLine, List<Rect> boundsList)
        {
            Point start = structureBondLine.First;
            Point end = structureBondLine.Second;

            return ClipLine(start, end, boundsList);
        }

        /// <summary>
        /// Clips the line between start and end points, if necessary.
        /// </summary>
        /// <param name="start">The starting point.</param>
        /// <param name="end">The end point.</param>
        /// <param name="boundsList">The clipping bounds, other than the edges of the page.</param>
        /// <returns>The possibly clipped line</returns>
        private static LineEnds ClipLine(Point start, Point end, List<Rect> boundsList)
        {
            // Each rect is checked in turn against the points as already clipped, so clipping
            // against one rect can move a point into or out of a later rect.
            foreach (Rect rect in boundsList)
            {
                if (rect.Contains(start))
                {
                    double verticalDistance = end.Y - start.Y;
                    double horizontalDistance = end.X - start.X;

                    // For a vertical line, the slope would divide by zero, so the point is moved
                    // straight to the rect edge facing the other end.
                    if (horizontalDistance != 0)
                    {
                        start = TryClipStartPointLeftRight(rect, 1, verticalDistance, horizontalDistance, start, end);
                    }
                    else if (end.Y < rect.Top)
                    {
                        start.Y = rect.Top - 1;
                    }
                    else if (end.Y > rect.Bottom)
                    {
                        start.Y = rect.Bottom + 1;
                    }
                }
                if (rect.Contains(end))
                {
                    double verticalDistance = end.Y - start.Y;
                    double horizontalDistance = end.X - start.X;

                    if (horizontalDistance != 0)
                    {
                        end = TryClipEndPointLeftRight(rect, 1, verticalDistance, horizontalDistance, start, end);
                    }
                    else if (start.Y < rect.Top)
                    {
                        end.Y = rect.Top - 1;
                    }
                    else if (start.Y > rect.Bottom)
                    {
                        end.Y = rect.Bottom + 1;
                    }
                }
            }
            return new LineEnds
            {
                First = start,
                Second = end
            };
        }
    }
}
