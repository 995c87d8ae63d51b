using System;
using System.Windows;
using System.Windows.Media;

namespace RennoTro
{
/// <summary>
/// Helper that uses ordered points to compute a continuous cubic bezier curve.
/// </summary>
public class Bezier {

    /// <summary>
    /// Getting the derivative of the specified point
    /// </summary>
    /// <param name="pts">list of points</param>
    /// <param name="i">point</param>
    /// <param name="a">tension</param>
    /// <returns>derivative</returns>
    private static Point GetDerivative(PointCollection pts, int i, double a) {
        // Fewer than two points leave no tangent to compute; a single point throws here.
        if (pts.Count < 2) {
            throw new ArgumentOutOfRangeException("pts", "MapBezier must contain at least two points.");
        }
        if (i == 0) {
            // End points use a one-sided difference to their only neighbour, so the curve leaves
            // the first point heading straight at the second.
            return new Point((pts[1].X - pts[0].X) / a, (pts[1].Y - pts[0].Y) / a);
        }
        if (i == pts.Count - 1) {
            return new Point((pts[i].X - pts[i - 1].X) / a, (pts[i].Y - pts[i - 1].Y) / a);
        }

        // Interior tangent is the chord from the previous to the next point divided by tension; a
        // larger tension gives shorter control arms and a tighter curve.
        return new Point((pts[i + 1].X - pts[i - 1].X) / a, (pts[i + 1].Y - pts[i - 1].Y) / a);
    }

    /// <summary>
    /// Getting points B1
    /// </summary>
    /// <param name="pts">list of points</param>
    /// <param name="i">point</param>
    /// <param name="a">tension</param>
    /// <returns>point B1</returns>
    private static Point GetB1(PointCollection pts, int i, double a) {
        Point d1 = GetDerivative(pts, i, a);
        // Moving a third of the tangent gives the cubic Bézier control point matching that
        // tangent, e.g. tangent (6, 3) at (0, 0) puts B1 at (2, 1).
        return new Point(pts[i].X + d1.X / 3, pts[i].Y + d1.Y / 3);
    }

    /// <summary>
    /// Getting points B2
    /// </summary>
    /// <param name="pts">list of points</param>
    /// <param name="i">point</param>
    /// <param name="a">tension</param>
    /// <returns>point B2</returns>
    private static Point GetB2(PointCollection pts, int i, double a) {
        Point d2 = GetDerivative(pts, i + 1, a);
        // B2 steps back along the next point's tangent, so neighbouring segments share a tangent
        // at their joint and the curve stays smooth.
        return new Point(pts[i + 1].X - d2.X / 3, pts[i + 1].Y - d2.Y / 3);
    }

    /// <summary>
    /// Getting list of bezier points (given the ordered points and tension)
    /// </summary>
    /// <param name="pts">list of points</param>
    /// <returns>list of bezier points</returns>
    private static PointCollection GetBezierPoints(PointCollection pts, double tension) {
        PointCollection bezierPts = new PointCollection();
        for (int i = 0; i < pts.Count; i++) {
            if (i == 0) {
                // The first point is only the figure's start; every later point adds two control
                // points and itself as an end point.
                bezierPts.Add(pts[0]);
            } else {
                bezierPts.Add(GetB1(pts, i - 1, tension));
                bezierPts.Add(GetB2(pts, i - 1, tension));
                bezierPts.Add(pts[i]);
            }
        }
        return bezierPts;
    }

    /// <summary>
    /// Getting the bezier continuous curve 
    /// </summary>
    /// <param name="pts">list of points</param>
    /// <returns>bezier continuous curve</returns>
    public static PathFigure GetBezierSegments(PointCollection pts, double tension) {
        PathFigure pthFigure = new PathFigure();
        pthFigure.Segments.Clear();
        pthFigure.IsClosed = false;
        PointCollection bezierPts = GetBezierPoints(pts, tension);
        pthFigure.StartPoint = bezierPts[0];
        // Each segment takes three consecutive entries after the start point; bezierPts always
        // holds 1 + 3*(n-1) points, so i + 2 stays in range.
        for (int i = 1; i < bezierPts.Count; i += 3) {
            pthFigure.Segments.Add(
                new BezierSegment {
                    Point1 = bezierPts[i],
                    Point2 = bezierPts[i + 1],
                    Point3 = bezierPts[i + 2],
                });
        }
        return pthFigure;
    }
}
}
