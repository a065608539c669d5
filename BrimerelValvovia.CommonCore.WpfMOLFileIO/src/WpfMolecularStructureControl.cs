using System;
using System.Windows;
using System.Windows.Media;

namespace BrimerelValvovia.CommonCore.WpfMOLFileIO
{
    /// <summary>
    /// Draws a molecular structure, fitted into the control and centred.
    /// </summary>
    public class WpfMolecularStructureControl : FrameworkElement
    {
        private StructureGeometry _structure;

        /// <summary>
        /// Builds the drawing from the builder; a structure without bonds draws nothing.
        /// </summary>
        public void InitializeStructureControl(MoleculeStructureBuilder builder)
        {
            _structure = builder != null && builder.HasBonds
                ? new StructureGeometry(builder, new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), SystemFonts.MessageFontSize)
                : null;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_structure == null)
            {
                return;
            }
            Rect bounds = _structure.ImageData.Bounds;
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }
            double scale = Math.Min(1, Math.Min(ActualWidth / bounds.Width, ActualHeight / bounds.Height));
            var transform = new Matrix();
            transform.Translate(-bounds.X, -bounds.Y);
            transform.Scale(scale, scale);
            transform.Translate((ActualWidth - bounds.Width * scale) / 2, (ActualHeight - bounds.Height * scale) / 2);
            drawingContext.PushTransform(new MatrixTransform(transform));
            drawingContext.DrawGeometry(Brushes.Black, null, _structure.TextData);
            drawingContext.DrawGeometry(Brushes.Black, new Pen(Brushes.Black, 1), _structure.LineData);
            drawingContext.Pop();
        }
    }
}
