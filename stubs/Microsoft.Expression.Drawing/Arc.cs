// Stand-in for Blend's drawing library (Microsoft.Expression.Drawing), which no registry serves:
// only the Arc shape and the UnitType that the programs' gauges use.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Media")]

namespace Microsoft.Expression.Media
{
    /// <summary>
    /// A sweep of 360 degrees or more is capped at 359.99 below, so a full turn leaves a hairline
    /// gap, where Blend's Arc draws a closed ring.
    /// </summary>
    public enum UnitType { Pixel, Percent }
}

namespace Microsoft.Expression.Shapes
{
    using Microsoft.Expression.Media;

    /// <summary>
    /// A ring segment inside Width x Height, from StartAngle to EndAngle in degrees (0 at 12 o'clock,
    /// clockwise), ArcThickness wide: in pixels, or for Percent a fraction of the radius.
    /// </summary>
    public class Arc : Shape
    {
        const FrameworkPropertyMetadataOptions Redraw = FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure;

        public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register(
            "StartAngle", typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0.0, Redraw));
        public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register(
            "EndAngle", typeof(double), typeof(Arc), new FrameworkPropertyMetadata(90.0, Redraw));
        public static readonly DependencyProperty ArcThicknessProperty = DependencyProperty.Register(
            "ArcThickness", typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0.0, Redraw));
        public static readonly DependencyProperty ArcThicknessUnitProperty = DependencyProperty.Register(
            "ArcThicknessUnit", typeof(UnitType), typeof(Arc), new FrameworkPropertyMetadata(UnitType.Pixel, Redraw));

        public double StartAngle { get { return (double)GetValue(StartAngleProperty); } set { SetValue(StartAngleProperty, value); } }
        public double EndAngle { get { return (double)GetValue(EndAngleProperty); } set { SetValue(EndAngleProperty, value); } }
        public double ArcThickness { get { return (double)GetValue(ArcThicknessProperty); } set { SetValue(ArcThicknessProperty, value); } }
        public UnitType ArcThicknessUnit { get { return (UnitType)GetValue(ArcThicknessUnitProperty); } set { SetValue(ArcThicknessUnitProperty, value); } }

        protected override Geometry DefiningGeometry
        {
            get
            {
                double width = double.IsNaN(Width) ? ActualWidth : Width;
                double height = double.IsNaN(Height) ? ActualHeight : Height;
                double sweep = Math.Min(Math.Abs(EndAngle - StartAngle), 359.99);
                if (sweep == 0 || width <= 0 || height <= 0)
                    return Geometry.Empty;
                double from = Math.Min(StartAngle, EndAngle), to = from + sweep;
                var outer = new Size(width / 2, height / 2);
                double thickness = ArcThicknessUnit == UnitType.Percent ? ArcThickness * Math.Min(outer.Width, outer.Height) : ArcThickness;
                var inner = new Size(Math.Max(outer.Width - thickness, 0), Math.Max(outer.Height - thickness, 0));
                bool large = sweep > 180;

                var figure = new PathFigure { StartPoint = OnEllipse(outer, width, height, from), IsClosed = true };
                figure.Segments.Add(new ArcSegment(OnEllipse(outer, width, height, to), outer, 0, large, SweepDirection.Clockwise, true));
                figure.Segments.Add(new LineSegment(OnEllipse(inner, width, height, to), true));
                figure.Segments.Add(new ArcSegment(OnEllipse(inner, width, height, from), inner, 0, large, SweepDirection.Counterclockwise, true));
                var geometry = new PathGeometry();
                geometry.Figures.Add(figure);
                return geometry;
            }
        }

        static Point OnEllipse(Size radius, double width, double height, double degrees)
        {
            double radians = degrees * Math.PI / 180;
            return new Point(width / 2 + radius.Width * Math.Sin(radians), height / 2 - radius.Height * Math.Cos(radians));
        }
    }
}
