/*
 * Builds the geometry of a connector from a point on one rectangle to a point on another. GetLine
 * first grows each rectangle to contain its point, then repeatedly moves working copies of the
 * start and end points outside their rectangles while the straight segment between them crosses a
 * rectangle edge (CheckStartPoint). It then classifies which side each original point lies on and
 * picks Bézier control points for that pair of sides. The curve is sampled into a polyline, and at
 * each end a finisher path of arcs and lines joins the original point to the moved point. The
 * result is a GeometryGroup holding the start finisher, the curve and the end finisher, in that
 * order.
 */
using CanvasLib.CanvasObject;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CanvasLib.Helpers
{
    public class FlowingLineCalculator
    {
        /// <summary>
        /// Distance in pixels by which moved points clear a rectangle, and the arc radius used by
        /// the finishers. It is static and public, so a change affects every later call.
        /// </summary>
        public static int LineMargin = 15;


        public static GeometryGroup GetLine(Point StartPoint, Point EndPoint, Rect startRec, Rect endRec, int segmentCount = 256)
        {

            Point start = StartPoint;
            Point end = EndPoint;

            startRec = AlignRectByPoint(start, startRec);
            endRec = AlignRectByPoint(end, endRec);

            // At most 32 passes. When both points moved in one pass, start goes back to the
            // original StartPoint while end keeps its new position. A pass where neither moved
            // ends the loop, and a pass where only one moved runs again.
            for (int i = 0; i < 32; i++)
            {
                bool startState = CheckStartPoint(start, end, startRec, ref start);
                // The end point is tested with the same method against the end rectangle, using
                // start as already moved by the line above.
                bool endState = CheckStartPoint(start, end, endRec, ref end);

                if (startState & endState)
                    start = StartPoint;
                else
                    if (!startState && !endState)
                    break;
            }


            // Sides come from the original points on the grown rectangles, so "VH", for example,
            // means the start is on a left or right edge and the end on a top or bottom edge.
            string pointSides = GetPointSide(StartPoint, startRec) + GetPointSide(EndPoint, endRec);

            var points = CalcPivots(start, end, pointSides);

            GeometryGroup geom = new GeometryGroup();
            geom.Children.Add(GetLineFinisher(StartPoint, startRec, start));
            geom.Children.Add(GetBezier(points, segmentCount));
            geom.Children.Add(GetLineFinisher(EndPoint, endRec, end));

            return geom;
        }

        static string GetPointSide(Point p, Rect r)
        {
            // Exact comparison. A corner point counts as "V" because that test comes first, and a
            // point on no edge gives "", which leads CalcPivots to a straight curve.
            if (p.X == r.TopLeft.X || p.X == r.TopRight.X)
                return "V";
            else
              if (p.Y == r.TopLeft.Y || p.Y == r.BottomLeft.Y)
                return "H";

            return "";
        }

        /// <summary>
        /// Расширяет область размером выступающей точки.
        /// </summary>
        static Rect AlignRectByPoint(Point p, Rect r)
        {
            Rect res = r;

            // Signed distances: leftX from the left edge, rightX from the right edge, bottomY from
            // the top edge and topY from the bottom edge.
            double leftX = p.X - r.TopLeft.X;
            double rightX = p.X - r.TopRight.X;
            double bottomY = p.Y - r.TopLeft.Y;
            double topY = p.Y - r.BottomLeft.Y;

            if (leftX <= 0 || rightX >= 0 || bottomY <= 0 || topY >= 0)
            {
                // Only the first outside side, in the order left, right, above, below, is
                // extended. A point exactly on an edge or inside leaves the rectangle as is.
                // Example: a rectangle at (10,10) sized 100×50 and the point (0,30) give leftX =
                // -10, so the result starts at X = 0 with width 110.
                if (leftX < 0)
                    res = new Rect(new Point(r.X - Math.Abs(leftX), r.Y), new Size(r.Width + Math.Abs(leftX), r.Height));
                else if (rightX > 0)
                    res = new Rect(new Point(r.X, r.Y), new Size(r.Width + rightX, r.Height));
                else if (bottomY < 0)
                    res = new Rect(new Point(r.X, r.Y - Math.Abs(bottomY)), new Size(r.Width, r.Height + Math.Abs(bottomY)));
                else if (topY > 0)
                    res = new Rect(new Point(r.X, r.Y), new Size(r.Width, r.Height + topY));
            }

            return res;

        }

        static Point GetIntersectionPointOfTwoLines(Point p1_1, Point p1_2, Point p2_1, Point p2_2, out int state)
        {
            // -2 stays when the lines cross outside either segment, and the point returned is then
            // the crossing of the infinite lines. For parallel or collinear lines the point stays
            // (0,0).
            state = -2;
            Point res;
            res = new Point() { };

            // t and s are the cross products for the two segment parameters and d is their shared
            // denominator; d = 0 means the lines are parallel.
            double t = (p2_2.X - p2_1.X) * (p1_1.Y - p2_1.Y) - (p2_2.Y - p2_1.Y) * (p1_1.X - p2_1.X);
            double s = (p1_2.X - p1_1.X) * (p1_1.Y - p2_1.Y) - (p1_2.Y - p1_1.Y) * (p1_1.X - p2_1.X);
            double d = (p2_2.Y - p2_1.Y) * (p1_2.X - p1_1.X) - (p2_2.X - p2_1.X) * (p1_2.Y - p1_1.Y);

            if (d == 0 && t != 0)//paralel no
            { state = -1; }
            else if (t == 0 && d == 0)//part
            { state = 0; }
            else
            {
                double c1 = t / d;
                double c2 = s / d;

                res.X = p1_1.X + c1 * (p1_2.X - p1_1.X);
                res.Y = p1_1.Y + c1 * (p1_2.Y - p1_1.Y);

                // State 1 needs the crossing to lie on both segments, judged with the tolerance of
                // IsPointOnLine so rounding on an edge still counts.
                if (IsPointOnLine(res, p2_1, p2_2) && IsPointOnLine(res, p1_1, p1_2))
                {
                    state = 1;       // see rule of 1>0>-1
                }
            }

            return res;
        }

        static bool IsPointOnLine(Point p, Point line_start, Point line_end)
        {
            // Horizontal and vertical segments accept points within 1 pixel of the line and inside
            // its range.
            if (line_start.Y == line_end.Y)
            {
                if (Math.Abs(p.Y - line_start.Y) < 1)
                    if (Math.Min(line_start.X, line_end.X) <= p.X && p.X <= Math.Max(line_start.X, line_end.X))
                        return true;
            }
            else if (line_start.X == line_end.X)
            {
                if (Math.Abs(p.X - line_start.X) < 1)
                    if (Math.Min(line_start.Y, line_end.Y) <= p.Y && p.Y <= Math.Max(line_start.Y, line_end.Y))
                        return true;
            }
            else
            {
                if (Math.Min(line_start.Y, line_end.Y) <= p.Y && p.Y <= Math.Max(line_start.Y, line_end.Y) && Math.Min(line_start.X, line_end.X) <= p.X && p.X <= Math.Max(line_start.X, line_end.X))
                {

                    // For sloped segments the point must lie in the bounding box. Its position
                    // along the segment is then measured as a fraction in Y and a fraction in X,
                    // and the point is accepted when the two fractions differ by less than 1.
                    if (Math.Abs((p.Y - line_start.Y) / (line_end.Y - line_start.Y) - (p.X - line_start.X) / (line_end.X - line_start.X)) < 1)
                        return true;

                }
            }

            return false;
        }


        /// <summary>
        /// Tests the segment p_start→p_end against the top, bottom, left and right edges of r, in
        /// that order. On the first crossing it moves detect out of the rectangle by LineMargin and
        /// returns true; otherwise it returns false with detect unchanged.
        /// </summary>
        static bool CheckStartPoint(Point p_start, Point p_end, Rect r, ref Point detect)
        {
            int state = 0;

            Point res = detect;

            // The top edge is tested only when detect is more than 1 pixel below it.
            if (detect.Y > r.TopLeft.Y + 1)
            {
                res = GetIntersectionPointOfTwoLines(p_start, p_end, r.TopLeft, r.TopRight, out state);
                if (state == 1)
                {
               
                    // If detect is above or below the rectangle, the point moves sideways past the
                    // nearer vertical edge; otherwise it moves above the crossing by LineMargin.
                    if (r.BottomLeft.Y <= detect.Y || detect.Y <= r.TopLeft.Y)
                    {
                        // Example: a rectangle from X = 0 to X = 100 and a crossing at X = 30 give
                        // X = -15 with the default margin of 15.
                        double middleX = r.TopLeft.X + ((r.TopRight.X - r.TopLeft.X) / 2);
                        if (res.X <= middleX)
                            res.X = r.TopLeft.X - LineMargin;
                        else
                            res.X = r.TopRight.X + LineMargin;
                    }
                    else
                        res.Y -= LineMargin;

                    detect = res;
                    return true;
                }
            }

            if (detect.Y < r.BottomLeft.Y - 1)
            {
                res = GetIntersectionPointOfTwoLines(p_start, p_end, r.BottomLeft, r.BottomRight, out state);
                if (state == 1)
                {
                    if (r.BottomLeft.Y <= detect.Y || detect.Y <= r.TopLeft.Y)
                    {
                        double middleX = r.TopLeft.X + ((r.TopRight.X - r.TopLeft.X) / 2);
                        if (res.X <= middleX)
                            res.X = r.TopLeft.X - LineMargin;
                        else
                            res.X = r.TopRight.X + LineMargin;
                    }
                    // Unlike the top-edge case, the margin is added to Y in both branches.
                    res.Y += LineMargin;
                    detect = res;
                    return true;
                }
            }


            if (detect.X > r.TopLeft.X + 1)
            {
                res = GetIntersectionPointOfTwoLines(p_start, p_end, r.TopLeft, r.BottomLeft, out state);
                if (state == 1)
                {
                
                    // If detect is left or right of the rectangle, the point moves above or below
                    // it depending on which half holds the crossing; otherwise it moves left of
                    // the crossing by LineMargin.
                    if (detect.X <= r.TopLeft.X || detect.X >= r.TopRight.X)
                    {
                        double middleY = r.TopLeft.Y + ((r.BottomLeft.Y - r.TopLeft.Y) / 2);
                        if (res.Y <= middleY)
                            res.Y = r.TopLeft.Y - LineMargin;
                        else
                            res.Y = r.BottomLeft.Y + LineMargin;
                    }
                    else
                        res.X -= LineMargin;

                    detect = res;
                    return true;
                }
            }

            if (detect.X < r.TopRight.X - 1)
            {
                res = GetIntersectionPointOfTwoLines(p_start, p_end, r.TopRight, r.BottomRight, out state);
                if (state == 1)
                {
                
                    // Mirrors the left-edge case and moves the point right of the right edge.
                    if (detect.X <= r.TopLeft.X || detect.X >= r.TopRight.X)
                    {
                        double middleY = r.TopRight.Y + ((r.BottomRight.Y - r.TopRight.Y) / 2);
                        if (res.Y <= middleY)
                            res.Y = r.TopRight.Y - LineMargin;
                        else
                            res.Y = r.BottomRight.Y + LineMargin;
                    }
                    else
                        res.X += LineMargin;

                    detect = res;
                    return true;
                }


            }

            return false;
        }

        static PolyLineSegment GetBezierApproximation(Point[] controlPoints, int outputSegmentCount)
        {
           

            // Takes segmentCount + 1 samples, so the default of 256 segments gives 257 points
            // including both ends.
            Point[] points = new Point[outputSegmentCount + 1];
            for (int i = 0; i <= outputSegmentCount; i++)
            {
                double t = (double)i / outputSegmentCount;
                points[i] = GetBezierPoint(t, controlPoints, 0, controlPoints.Length);
            }
            return new PolyLineSegment(points, true);
        }

        /// <summary>
        /// De Casteljau recursion: the point for count control points starting at index blends, at
        /// t, the curves of the first count-1 and the last count-1 of them. Example: t = 0.5 with
        /// (0,0) and (10,0) gives (5,0). The number of calls doubles with each extra point, which
        /// stays small for the at most four points CalcPivots returns.
        /// </summary>
        static Point GetBezierPoint(double t, Point[] controlPoints, int index, int count)
        {
            if (count == 1)
                return controlPoints[index];

            var P0 = GetBezierPoint(t, controlPoints, index, count - 1);
            var P1 = GetBezierPoint(t, controlPoints, index + 1, count - 1);
            return new Point((1 - t) * P0.X + t * P1.X, (1 - t) * P0.Y + t * P1.Y);
        }
        static Geometry GetBezier(Point[] points, int segmentCount = 256)
        {
            var lineSegments = GetBezierApproximation(points, segmentCount);

            // The figure starts at the first sample, which equals the first control point because
            // t = 0 there, and is left open.
            PathFigure bezierFigure = new PathFigure(lineSegments.Points[0],
                                              new PathSegment[] { lineSegments },
                                              false);

            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            pathFigureCollection.Add(bezierFigure);

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures = pathFigureCollection;

            return pathGeometry;
        }

        static Point[] CalcPivots(Point start, Point end, string pSides)
        {
            // Both ends on left or right edges: two control points at the horizontal midpoint give
            // an S curve that leaves and enters horizontally. Example: (0,0) to (100,50) uses
            // (50,0) and (50,50).
            if (pSides == "VV")
                return new Point[] { start,
                    new Point(start.X + (end.X - start.X) / 2, start.Y),
                    new Point(start.X + (end.X - start.X) / 2, end.Y),
                    end
                };

            // Both ends on top or bottom edges: the control points sit at the vertical midpoint,
            // so the curve leaves and enters vertically.
            if (pSides == "HH")
                return new Point[] { start,
                    new Point(start.X, start.Y + (end.Y - start.Y) / 2),
                    new Point(end.X, start.Y + (end.Y - start.Y) / 2),
                    end
                };

            // Mixed sides use one corner control point, which gives a quadratic curve.
            if (pSides == "VH")
                return new Point[] { start,
                    new Point(end.X, start.Y),
                    end
                };

            if (pSides == "HV")
                return new Point[] { start,
                    new Point(start.X, end.Y),
                    end
                };

            // Any other side pair, including an empty side, gives a straight segment.
            return new Point[] { start,
                    end
                };
        }



        /// <summary>
        /// Draws from the original point start to the moved point end around the side of r that
        /// start lies on: an arc out by LineMargin, a straight run parallel to that edge, an arc
        /// back in line with end, then a line to end. It returns an empty geometry when the points
        /// match or when start lies strictly inside r.
        /// </summary>
        static Geometry GetLineFinisher(Point start, Rect r,Point end)
        {
            PathGeometry lines = new PathGeometry();
            if (start != end)
            {

                // The right side is checked first, then left, top and bottom, and the first match
                // wins, so a corner point takes the left/right route.
                if (start.X >= r.TopRight.X)
                {
                    PathFigure pathFigure = new PathFigure();
                    pathFigure.StartPoint = start;                   
                    // The sweep direction follows whether end is above or below start, so the arc
                    // bends toward end.
                    pathFigure.Segments.Add(new ArcSegment(new Point(start.X + LineMargin, end.Y < start.Y ? start.Y - LineMargin : start.Y + LineMargin), new Size(LineMargin, LineMargin), 45, false, end.Y < start.Y ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, true));
                    pathFigure.Segments.Add(new LineSegment(new Point(start.X + LineMargin, end.Y < start.Y ? end.Y + LineMargin : end.Y - LineMargin), true));
                    pathFigure.Segments.Add(new ArcSegment(new Point(start.X, end.Y), new Size(LineMargin, LineMargin), 45, false, end.Y < start.Y ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, true));
                    pathFigure.Segments.Add(new LineSegment(end, true));
                    lines.Figures.Add(pathFigure);
                    return lines;
                }

                if (start.X <= r.TopLeft.X)
                {
                    PathFigure pathFigure = new PathFigure();
                    pathFigure.StartPoint = start;                    
                    pathFigure.Segments.Add(new ArcSegment(new Point(start.X - LineMargin, end.Y < start.Y ? start.Y - LineMargin : start.Y + LineMargin), new Size(LineMargin, LineMargin), 45, false, end.Y < start.Y ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true));
                    pathFigure.Segments.Add(new LineSegment(new Point(start.X - LineMargin, end.Y < start.Y ? end.Y + LineMargin : end.Y - LineMargin), true));
                    pathFigure.Segments.Add(new ArcSegment(new Point(start.X, end.Y), new Size(LineMargin, LineMargin), 45, false, end.Y < start.Y ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true));
                    pathFigure.Segments.Add(new LineSegment(end, true));
                    lines.Figures.Add(pathFigure);
                    return lines;
                }

                if (start.Y <= r.TopLeft.Y)
                {
                    PathFigure pathFigure = new PathFigure();
                    pathFigure.StartPoint = start;                    
                    // For top and bottom sides, whether end lies left or right of start picks the
                    // offset direction and the sweep.
                    pathFigure.Segments.Add(new ArcSegment(new Point(end.X < start.X ? start.X - LineMargin : start.X + LineMargin, start.Y - LineMargin), new Size(LineMargin, LineMargin), 45, false, end.X < start.X ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, true));
                    pathFigure.Segments.Add(new LineSegment(new Point(end.X < start.X ? end.X + LineMargin : end.X - LineMargin, start.Y - LineMargin), true));
                    pathFigure.Segments.Add(new ArcSegment(new Point(end.X, start.Y), new Size(LineMargin, LineMargin), 45, false, end.X < start.X ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, true));
                    pathFigure.Segments.Add(new LineSegment(end, true));

                    lines.Figures.Add(pathFigure);
                    return lines;
                }

                if (start.Y >= r.BottomLeft.Y)
                {
                    PathFigure pathFigure = new PathFigure();
                    pathFigure.StartPoint = start;                   
                    pathFigure.Segments.Add(new ArcSegment(new Point(end.X < start.X ? start.X - LineMargin : start.X + LineMargin, start.Y + LineMargin), new Size(LineMargin, LineMargin), 45, false, end.X < start.X ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true));
                    pathFigure.Segments.Add(new LineSegment(new Point(end.X < start.X ? end.X + LineMargin : end.X - LineMargin, start.Y + LineMargin), true));
                    pathFigure.Segments.Add(new ArcSegment(new Point(end.X, start.Y), new Size(LineMargin, LineMargin), 45, false, end.X < start.X ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true));
                    pathFigure.Segments.Add(new LineSegment(end, true));
                    lines.Figures.Add(pathFigure);
                    return lines;
                }
            }

            return lines;
        }

    }
}
