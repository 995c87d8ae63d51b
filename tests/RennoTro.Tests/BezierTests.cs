using System.Linq;
using System.Windows;
using System.Windows.Media;
using Xunit;

namespace RennoTro.Tests
{
    public class BezierTests
    {
        [Fact]
        public void EachPointAfterTheFirstEndsOneSegment()
        {
            PointCollection points = new PointCollection { new Point(0, 0), new Point(10, 5), new Point(20, 0) };
            PathFigure figure = Bezier.GetBezierSegments(points, 2);
            BezierSegment[] segments = figure.Segments.Cast<BezierSegment>().ToArray();

            Assert.Equal(new Point(0, 0), figure.StartPoint);
            // Three points give two segments; the first point becomes only the StartPoint, never a
            // segment end.
            Assert.Equal(2, segments.Length);
            Assert.Equal(new Point(10, 5), segments[0].Point3);
            Assert.Equal(new Point(20, 0), segments[1].Point3);
            // The first control point leaves the start a third of the tangent (10, 5) / 2 away.
            Assert.Equal(10 / 6.0, segments[0].Point1.X, 6);
        }
    }
}
