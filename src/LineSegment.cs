using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;

namespace MiveMex
{
    /// <summary>
    /// Straight segment with a cached unit tangent and plan normal, and bounds that are filled only
    /// by AssignIntervals.
    /// </summary>
    public class LineSegment : ISegment, IBounds, GH_IO.GH_ISerializable
    {
        public Line Line;

        public Vector3d Tangent;
        public Vector3d Normal;

        private Bounds _bounds;

        public Bounds Bounds
        {
            get
            {
                return _bounds;
            }
        }

        public Point3d PointAtStart
        {
            get
            {
                return Line.From;
            }
        }
        public Point3d PointAtEnd
        {
            get
            {
                return Line.To;
            }
        }

        //ICurve related members
        public bool IsLine
        {
            get
            {
                return true;
            }
        }

        //Construction
        public LineSegment() { }

        public LineSegment(Line line)
        {
            this.Line = line;

            Tangent = line.UnitTangent;
            // Tangent × Z points to the right of the direction of travel in plan, e.g. tangent +X
            // gives normal -Y.
            Normal = Vector3d.CrossProduct(Tangent, Vector3d.ZAxis);
        }

        public LineSegment(Point3d from, Point3d to)
        {
            this.Line = new Line(from, to);

            Tangent = Line.UnitTangent;
            Normal = Vector3d.CrossProduct(Tangent, Vector3d.ZAxis);
        }

        //Required call for updating bounds
        public void AssignIntervals()
        {
            // Bounds are not refreshed by the constructors, Transform, Reverse or
            // PerformConnection, so this must be called again after the line changes.
            _bounds = new Bounds(PointAtStart, PointAtEnd);
        }

        public LineSegment Duplicate()
        {
            // The copy does not carry the bounds, so AssignIntervals must be called on it too.
            return new LineSegment(Line);
        }

        public void Transform(Transform xform)
        {
            this.Line.Transform(xform);

            //Update the tangent and normal info
            Tangent = Line.UnitTangent;
            Normal = Vector3d.CrossProduct(Tangent, Vector3d.ZAxis);
        }

        //Serialization related members
        public bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            var lineFrom = new GH_IO.Types.GH_Point3D(Line.FromX, Line.FromY, Line.FromZ);
            var lineTo = new GH_IO.Types.GH_Point3D(Line.ToX, Line.ToY, Line.ToZ);

            // These keys must match the ones Read uses.
            writer.SetBoolean("IsLine", IsLine);
            writer.SetPoint3D("From", lineFrom);
            writer.SetPoint3D("To", lineTo);

            return true;
        }

        public bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            //Read from file
            var lineFrom = reader.GetPoint3D("From");
            var lineTo = reader.GetPoint3D("To");

            Point3d pt_from = new Point3d(lineFrom.x, lineFrom.y, lineFrom.z);
            Point3d pt_To = new Point3d(lineTo.x, lineTo.y, lineTo.z);

            // Only the points are restored; bounds stay unset until AssignIntervals runs.
            Line = new Line(pt_from, pt_To);
            Tangent = Line.UnitTangent;
            Normal = Vector3d.CrossProduct(Tangent, Vector3d.ZAxis);

            return true;
        }

        //Member functions

        public Curve ProduceCurve()
        {
            return new LineCurve(Line);
        }

        //lineSeg is the other line segment with which this shows possible intersection
        //It is the other that is extended towards this one
        public bool CheckExtensionHitsBounds(LineSegment lineSeg, bool isStart)
        {
            // Rejects early when the extension of lineSeg from its chosen end points away from
            // this segment's bounds on either plan axis.
            Vector3d extensionTangent;
            double pointOnLineX, pointOnLineY;

            if (isStart)
            {
                // Extending from the start goes backwards along the tangent.
                extensionTangent = -lineSeg.Tangent;
                pointOnLineX = lineSeg.Line.FromX;
                pointOnLineY = lineSeg.Line.FromY;
            }
            else
            {
                extensionTangent = lineSeg.Tangent;
                pointOnLineX = lineSeg.Line.ToX;
                pointOnLineY = lineSeg.Line.ToY;
            }

            //Check if the extension can hit the bounds
            var dcomp_x = extensionTangent.X;
            var dcomp_y = extensionTangent.Y;

            if (dcomp_x > 0 && this.Bounds.max.X < pointOnLineX) { return false; }
            if (dcomp_x < 0 && this.Bounds.min.X > pointOnLineX) { return false; }
            if (dcomp_y > 0 && this.Bounds.max.Y < pointOnLineY) { return false; }
            if (dcomp_y < 0 && this.Bounds.min.Y > pointOnLineY) { return false; }

            return true;
        }

        /// <summary>
        /// Tells if the line extension hits this line segments boundary
        /// </summary>
        /// <param name="extensionLine"></param>
        /// <returns></returns>
        public bool CheckExtensionHitsBounds(Line extensionLine)
        {
            // The extension is taken to run from From towards To and beyond.
            Vector3d extensionTangent = extensionLine.UnitTangent;
            double pointOnLineX = extensionLine.FromX;
            double pointOnLineY = extensionLine.FromY;

            //Check if the extension can hit the bounds
            var dcomp_x = extensionTangent.X;
            var dcomp_y = extensionTangent.Y;

            if (dcomp_x > 0 && this.Bounds.max.X < pointOnLineX) { return false; }
            if (dcomp_x < 0 && this.Bounds.min.X > pointOnLineX) { return false; }
            if (dcomp_y > 0 && this.Bounds.max.Y < pointOnLineY) { return false; }
            if (dcomp_y < 0 && this.Bounds.min.Y > pointOnLineY) { return false; }

            return true;
        }

        public Point3d PointAtConnection(ConnectionArgs trimArgs)
        {
            return Line.PointAt(trimArgs.Value);
        }

        public void Reverse()
        {
            Line.Flip();

            //Update the tangent and normal info
            Tangent.Reverse();
            // Reversing both keeps Normal equal to Tangent × Z for the flipped line.
            Normal.Reverse();
        }

        /// <summary>
        /// Both parts keep the original direction and split at the parameter, e.g. 0.25 on a 0..8
        /// line gives lengths 2 and 6.
        /// </summary>
        public bool Split(ConnectionArgs trimExtendArgs, out LineSegment seg0, out LineSegment seg1)
        {
            Point3d splitPt = Line.PointAt(trimExtendArgs.Value);
            Line line0 = new Line(this.Line.From, splitPt);
            Line line1 = new Line(splitPt, this.Line.To);

            seg0 = new LineSegment(line0);
            seg1 = new LineSegment(line1);

            return true;
        }

        public void PerformConnection(ConnectionArgs trimExtendArgs, bool isStart)
        {
            if (isStart)
            {
                // default(ConnectionArgs) has isInitialized false, so that end is kept as is.
                PerformConnection(trimExtendArgs, default(ConnectionArgs));
            }
            else
            {
                PerformConnection(default(ConnectionArgs), trimExtendArgs);
            }
        }

        public void PerformConnection(ConnectionArgs startArgs, ConnectionArgs endArgs)
        {
            if (!startArgs.isInitialized && !endArgs.isInitialized) { return; }

            // Parameters outside 0..1 extend the line, those inside trim it. Tangent and Normal
            // are not changed, so a parameter that flips the direction leaves them stale.
            Point3d start = startArgs.isInitialized ? Line.PointAt(startArgs.Value) : Line.From;
            Point3d end = endArgs.isInitialized ? Line.PointAt(endArgs.Value) : Line.To;
            Line = new Line(start, end);
        }

        //Static helper function for connection

        //The second line is extended to connect to the first line
        //isStart tells if the second param line is extended at either start or end
        public static bool ConnectByExtension(Line lineToConnect, LineSegment lineSegToCut, bool isStart, double tol, out ConnectionArgs lineExtensionArgs, out ConnectionArgs thisCuttingArgs)
        {
            lineExtensionArgs = default(ConnectionArgs);
            thisCuttingArgs = default(ConnectionArgs);

            double param0;
            double param1;

            // A false result covers parallel lines; those are checked for being collinear before
            // giving up.
            if (!Intersection.LineLine(lineToConnect, lineSegToCut.Line, out param0, out param1, tol, false))
            {
                //Check if the previous to lines are colinear then the parameters will be extrem
                double fromParam0on1, toParam0on1;
                bool isOverlapping;
                if (Utils_Line.AreParallelLinesColinear(lineToConnect, lineSegToCut.Line, out fromParam0on1, out toParam0on1, out isOverlapping))
                {
                    // Overlapping collinear lines are not joined by extension.
                    if (isOverlapping) { return false; }

                    //line0 extended towards line1
                    if (isStart)
                    {
                        //Colinear line1 is at extension direction (isStart)
                        if (fromParam0on1 < 0) { return false; }
                        // For collinear lines the cut point on the other line is its nearer end
                        // and the extension reaches as far as that.
                        param1 = Math.Max(fromParam0on1, toParam0on1);
                        param0 = Math.Min(fromParam0on1, toParam0on1);
                    }
                    else
                    {
                        //Colinear line1 is at extension direction (isStart)
                        if (fromParam0on1 > 0) { return false; }
                        param1 = Math.Min(fromParam0on1, toParam0on1);
                        param0 = Math.Max(fromParam0on1, toParam0on1);
                    }
                }
                else
                {
                    return false;
                }
            }

            // The hit must lie on the segment being cut and beyond the extended end of
            // lineToConnect: at or before 0 for the start, at or past 1 for the end.
            var isOnLine1 = param1 >= 0 && param1 <= 1;
            var isOnLine0 = isStart ? param0 <= 0 : param0 >= 1;

            if (isOnLine0 && isOnLine1)
            {
                // The extension arg is not a trim, and the cut arg on the other line is.
                lineExtensionArgs = new ConnectionArgs(param0, false);
                thisCuttingArgs = new ConnectionArgs(param1, true);
                return true;
            }

            return false;
        }

        //The line param at which connection happens with respet to the first
        private static bool ConnectColinearLines(double[] paramsOnLine1, 
                                                    double fromParam0on1, double toParam0on1, bool isStart0, bool isStart1)
        {
            //0--1--1*--0* = Intersection_0:1, Intersection_1:0*, i.e.connection occurs near 1*
            //--------
            //0--1--0*--1* = Intersection_0:1, Intersection_1:1*, i.e.connection occurs near 0*
            //Intersection = (fromParam0on1 + toParam0on1) / 2
            if (paramsOnLine1[0] == 0)//0, 0.5 1 1.5
            {
                // With 0 first and 1 last, line0 covers line1 fully, so there is no single end to
                // join.
                if (paramsOnLine1[3] == 1)//1, 1.5 0 1
                {
                    return false;
                }

                //Check reachability of colinear lines, wheather they are reachable
                //0--1--1*--0* = Intersection_1:0*, i.e.connection occurs near 1*
                if (isStart1)
                {
                    //Colinear line ... * must be at (***) 0* cut
                    //Line0 closest point to the colinear found at isStart parameter
                    //0--1--1*--0*, 1 is at start of this, 0* is at start of nxt
                    return false;
                }
                //--------
                //0--1--0*--1* = Intersection_1:1*, i.e.connection occurs near 0*
                if (toParam0on1 < fromParam0on1)
                {
                    //0--1--0*--1* = intersection is near 0*
                    if(isStart0)
                    {
                        return false;
                    }
                }
                else
                {
                    //1--0*--0--1* = intersection is near 1*
                    if (!isStart0)
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (paramsOnLine1[3] != 1)//1.5, 1, 0.5 0
                {
                    return false;
                }

                //--------
                //0*--0--1*--1 = Intersection_1:0*, i.e.connection occurs near 0*
                if (!isStart1)
                {
                    //Colinear line ... * must be at (***) 1* cut
                    //Line0 closest point to the colinear found at isStart parameter
                    //0--1--1*--0*, 1 is at start of this, 0* is at start of nxt
                    return false;
                }

                // ------
                //0*--1*--1--0
                if (toParam0on1 < fromParam0on1)
                {
                    //0* -- 1* -- 1 -- 0, interscetion is near 1
                    if (!isStart0)
                    {
                        return false;
                    }
                }
                else
                {
                    //1* -- 0* -- 0 -- 1, intersection is near 0
                    if (isStart0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        //Can't be used when both args are trimmed nor over-connected
        //Use overload to connnect chained segments
        public static bool ConnectSegments(LineSegment line0, LineSegment line1,
                                                bool isStart0, bool isStart1,
                                                        double tol,
                                                            out ConnectionArgs args0, out ConnectionArgs args1)
        {
            args0 = default(ConnectionArgs);
            args1 = default(ConnectionArgs);

            double param0, param1;

            //Does intersect
            if (!Intersection.LineLine(line0.Line, line1.Line, out param0, out param1, tol, false))
            {
                double fromParam0on1, toParam0on1;
                if (Utils_Line.AreParallelLinesColinear(line0.Line, line1.Line, out fromParam0on1, out toParam0on1))
                {
                    //For colinearity ensure that lines are reachable
                    //parameters for line1
                    double[] paramsOnLine1 = new double[] { fromParam0on1, toParam0on1, 0, 1 };
                    System.Array.Sort(paramsOnLine1);

                    //One param of the line0 must be 0.0 and the other 1.0
                    if (!ConnectColinearLines(paramsOnLine1, fromParam0on1, toParam0on1, isStart0, isStart1))
                    {
                        return false;
                    }

                    // Joins collinear lines at the middle of the inner two parameters, e.g. sorted
                    // {0, 1, 1.4, 2} gives 1.2.
                    param1 = (paramsOnLine1[1] + paramsOnLine1[2]) / 2;
                    var pt = line1.Line.PointAt(param1);
                    param0 = line0.Line.ClosestParameter(pt);

                    //Needs to cut both ends as the lines are colinear
                }
                else
                {
                    return false;
                }
            }
            // isTrim here means the parameter falls inside the segment; the overloads below set it
            // the same way through !isExtension.
            bool isTrim0 = 0 <= param0 && param0 <= 1;
            bool isTrim1 = 0 <= param1 && param1 <= 1;

            args0 = new ConnectionArgs(param0, isTrim0);
            args1 = new ConnectionArgs(param1, isTrim1);

            //These are opposite booleans
            if (isStart0 && param0 > 1) { return false; }
            if (!isStart0 && param0 < 0) { return false; }
            if (isStart1 && param1 > 1) { return false; }
            if (!isStart1 && param1 < 0) { return false; }

            //After connection all params are in 0 to 1 range
            return true;
        }

        public static bool ConnectSegments(LineSegment line0, LineSegment line1, bool trimBoth, out ConnectionArgs args0, out ConnectionArgs args1)
        {
            args0 = default(ConnectionArgs);
            args1 = default(ConnectionArgs);
            double param0;
            double param1;

            // This overload uses the default tolerance and a finite line test.
            if (Intersection.LineLine(line0.Line, line1.Line, out param0, out param1))
            {
                //Unless they are parallel intersection does intersect
            }
            else
            {
                bool isOverlapping;
                double fromParam0on1, toParam0on1;

                if (Utils_Line.AreParallelLinesColinear(line0.Line, line1.Line, out fromParam0on1, out toParam0on1, out isOverlapping))
                {
                    if (!isOverlapping)
                    {
                        return false;
                    }
                    else
                    {
                        //For colinearity ensure that lines are reachable
                        //parameters for line1
                        double[] paramsOnLine1 = new double[] { fromParam0on1, toParam0on1, 0, 1 };
                        System.Array.Sort(paramsOnLine1);


                        //One param of the line0 must be 0.0 and the other 1.0
                        if ((paramsOnLine1[0] == 0 && paramsOnLine1[3] != 1) || (paramsOnLine1[0] != 0 && paramsOnLine1[3] == 1))
                        {
                            param1 = (paramsOnLine1[1] + paramsOnLine1[2]) / 2;
                            var pt = line1.Line.PointAt(param1);
                            param0 = line0.Line.ClosestParameter(pt);
                        }
                        else
                        {
                            return false;
                        }

                        //Needs to cut both ends as the lines are colinear
                    }
                }
                else
                {
                    return false;
                }
            }

            bool isExtension0 = param0 < 0 || param0 > 1;
            bool isExtension1 = param1 < 0 || param1 > 1;

            // When trimBoth is set, a join that needs an extension is rejected.
            if (trimBoth && (isExtension0 || isExtension1)) { return false; }

            args0 = new ConnectionArgs(param0, !isExtension0);
            args1 = new ConnectionArgs(param1, !isExtension1);

            //After connection all params are in 0 to 1 range
            return true;
        }

        public static bool ConnectSegments(LineSegment line0, LineSegment line1,
                                                bool isStart0, bool isStart1, 
                                                bool isTrimOnly0, bool isTrimOnly1, 
                                                        out ConnectionArgs args0, out ConnectionArgs args1)
        {
            //line0 is cut by line1
            //line1 is extended to touch intersection with line0 if necessary 

            args0 = default(ConnectionArgs);

            args1 = default(ConnectionArgs);

            double param0;
            double param1;
            if (Intersection.LineLine(line0.Line, line1.Line, out param0, out param1))
            {
                //Unless they are parallel intersection does intersect, now it intersects
            }
            else
            {
                double toParam0on1;
                double fromParam0on1;


                if (Utils_Line.AreParallelLinesColinear(line0.Line, line1.Line, out fromParam0on1, out toParam0on1))
                {
                    //For colinearity ensure that lines are reachable
                    //parameters for line1
                    double[] paramsOnLine1 = new double[] { fromParam0on1, toParam0on1, 0, 1 };
                    System.Array.Sort(paramsOnLine1);

                    //One param of the line0 must be 0.0 and the other 1.0
                    if (!ConnectColinearLines(paramsOnLine1, fromParam0on1, toParam0on1, isStart0, isStart1))
                    {
                        return false;
                    }

                    param1 = (paramsOnLine1[1] + paramsOnLine1[2]) / 2;
                    var pt = line1.Line.PointAt(param1);
                    param0 = line0.Line.ClosestParameter(pt);

                    //Needs to cut both ends as the lines are colinear
                }
                else
                {
                    return false;
                }
            }

            bool isExtension0 = (param0 < 0 || param0 > 1);
            bool isExtension1 = (param1 < 0 || param1 > 1);

            // isTrimOnly forbids extending that line, so a parameter outside 0..1 fails.
            if (isTrimOnly0 & isExtension0) { return false; }
            if (isStart0 & param0 > 1) { return false; }
            if (!isStart0 & param0 < 0) { return false; }
            if (isTrimOnly1 & isExtension1) { return false; }
            if (isStart1 & param1 > 1) { return false; }
            if (!isStart1 & param1 < 0) { return false; }

            //return result 
            args0 = new ConnectionArgs(param0, !isExtension0);
            args1 = new ConnectionArgs(param1, !isExtension1);
            

            //After connection all params are in 0 to 1 range
            return true;
        }

        /// <summary>
        /// Offsets this segment
        /// </summary>
        public static LineSegment[] ProduceOffsetLineSegment(Curve segment, double distance, double divide_distance, double tol)
        {

            LineSegment[] offsetLines;

            //Try to process before in the case of ArcSegments
            if (segment.IsLinear(tol))
            {
                Line offsetLine = OffsetSingleLine(new Line(segment.PointAtStart, segment.PointAtEnd), distance);
                offsetLines = new LineSegment[] { new LineSegment(offsetLine)};
            }
            else
            {
                Point3d[] divisions;
                // DivideByLength gives null when the curve is shorter than divide_distance; the
                // start point alone then stands for it, so one chord spans the curve.
                segment.DivideByLength(divide_distance, true, out divisions);
                divisions ??= new Point3d[] { segment.PointAtStart };

                //Somehow first and last are not at extremes always
                if(divisions.Last() != segment.PointAtEnd)
                {
                    // The end point is appended so the last chord reaches the curve end.
                    divisions = divisions.Append(segment.PointAtEnd).ToArray();
                }


                int segmentIndexCount = divisions.Length - 1;

                offsetLines = new LineSegment[segmentIndexCount];

                //First pt
                Point3d from = divisions[0];

                //Offset each line of the divisions
                for (int i = 0;  i < segmentIndexCount; i++)
                {
                    //Actual from 'to' next division pt
                    Point3d to = divisions[i + 1];
                    Line offsetLine = OffsetSingleLine(new Line(from, to), distance);

                    offsetLines[i] = new LineSegment(offsetLine);

                    //from next
                    from = to;
                }
            }


            return offsetLines;
        }

        public static Line OffsetSingleLine(Line line, double distance)
        {

            // The shift is toward direction × Z, the right side in plan; a negative distance
            // offsets to the left.
            Vector3d offsetVector = Vector3d.CrossProduct(line.Direction, Vector3d.ZAxis);
            offsetVector.Unitize();
            offsetVector *= distance;//X Side

            Transform xform = Rhino.Geometry.Transform.Translation(offsetVector);
            line.Transform(xform);//Firsttransformation
            return line;
        }

        /// <summary>
        /// Joins each segment's end to the next one's start. The return value tells whether
        /// segments were removed, and the lists are changed in place.
        /// </summary>
        public static bool ConnectChainedSegments(List<LineSegment> CurveSegments, bool isClosed, double tol, 
                                                        out List<ConnectionArgs> StartArgs, out List<ConnectionArgs> EndArgs)
        {
            StartArgs = new List<ConnectionArgs>();
            EndArgs = new List<ConnectionArgs>();

            ConnectionArgs endArg;
            ConnectionArgs startArg;

            //True when the closed polyline is connected
            if (isClosed)
            {
                //Connect the ends
                LineSegment lastSeg = CurveSegments.Last();
                LineSegment firstSeg = CurveSegments.First();

                // A closed chain also joins last to first; these args become the first start and
                // the last end.
                ConnectSegments(lastSeg, firstSeg,
                                isStart0: false, isStart1: true,
                                        tol,
                                            out endArg, out startArg);
            }
            else
            {
                // Open ends keep their full length, parameters 0 and 1.
                startArg = new ConnectionArgs(0.0, true);
                endArg = new ConnectionArgs(1.0, true);
            }

            //Populate the start index
            StartArgs.Add(startArg);

            //Connect the chain
            for (int i = 0; i < CurveSegments.Count - 1; i++)
            {
                var curvSeg_1 = CurveSegments[i];
                var curvSeg_2 = CurveSegments[i + 1];
                ConnectionArgs curvSeg_1Arg, curvSeg_2Arg;
                // The return value is ignored, so a failed pair still adds default args with Value
                // 0 and isInitialized false.
                ConnectSegments(curvSeg_1, curvSeg_2,
                                    isStart0: false, isStart1: true,
                                        tol,
                                            out curvSeg_1Arg, out curvSeg_2Arg);

                //Providing the end arg of line_0
                EndArgs.Add(curvSeg_1Arg);

                //Providing the start arg of line_1
                StartArgs.Add(curvSeg_2Arg);
            }

            //Add final end
            EndArgs.Add(endArg);

            bool segmentsRemoved = false;

            //On inner segments remove unconnected chain
            for (int i = 1; i < CurveSegments.Count - 1; i++)
            {
                // An end parameter below the start parameter means the segment would be inverted,
                // so it is dropped; i-- checks the shifted entry again.
                if (EndArgs[i].Value < StartArgs[i].Value)
                {
                    CurveSegments.RemoveAt(i);
                    StartArgs.RemoveAt(i);
                    EndArgs.RemoveAt(i);
                    i--;
                    segmentsRemoved = true;
                }
            }

            //At middle of this method we removed all flipready segments
            //Now remove trim side segments which are miss aligned
            //Only for multi line segments, i.e. polyline
            if (CurveSegments.Count > 2)
            {
                //Is the input polyline is flipped
                if (EndArgs[0].Value < StartArgs[0].Value)
                {
                    CurveSegments.RemoveAt(1);
                    StartArgs.RemoveAt(1);
                    EndArgs.RemoveAt(1);
                    segmentsRemoved = true;
                }
            }

            //At middle of this method we removed all flipready segments
            //Now remove trim side segments which are miss aligned
            //Only for multi line segments, i.e. polyline
            var lastIndex = CurveSegments.Count - 1;
            if (CurveSegments.Count > 2)
            {
                //Is the input polyline is flipped
                if (EndArgs[lastIndex].Value < StartArgs[lastIndex].Value)
                {
                    // lastIndex is taken after the removals above; an inverted last segment
                    // removes the one before it.
                    CurveSegments.RemoveAt(lastIndex - 1);
                    StartArgs.RemoveAt(lastIndex - 1);
                    EndArgs.RemoveAt(lastIndex - 1);
                    segmentsRemoved = true;
                }
            }

            return segmentsRemoved;
        }

    }
}
