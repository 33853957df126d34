/*
 * Keeps an ordered chain of line segments together with a cached bounding box and two
 * outward-pointing end lines, and offers building, joining, transforming, splitting, trimming,
 * Grasshopper serialization and connection searches on that chain. Every location on the chain is
 * expressed as a ConnectionArgs pair of segment index and segment parameter, where 0 is the
 * segment start and 1 its end. The search methods (ClosestPoint, IntersectPolyCurves,
 * ConnectPolyCurvesAtEnds, ConnectPolyCurve) fill such pairs, and Split, PointAtConnection and the
 * PerformConnection family consume them. Any change to the segment list must be followed by
 * refreshing the bounds and end lines, either through AssignIntervals or by recomputing them
 * directly, because other methods read the cached values rather than recomputing them.
 */
using MiveMex.Geometry;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;

namespace MiveMex
{
    /// <summary>
    /// Polyline made only of LineSegment items; the IsPolyCurve, IsPolyline and IsMixSegment flags
    /// are fixed constants, so callers can tell this chain type apart from others sharing the same
    /// interfaces.
    /// </summary>
    public class PolySegment : IBounds, GH_ISerializable
    {
        public List<LineSegment> Segments => _segments;
        /// <summary>
        /// Reading this on an empty chain throws, since First() needs at least one segment; every
        /// public constructor puts at least one segment in.
        /// </summary>
        public Point3d PointAtStart => Segments.First().Line.From;
        public Point3d PointAtEnd => Segments.Last().Line.To;
        private Line _lineAtStart;
        /// <summary>
        /// Starts at the chain's start point and points away from the chain, opposite to the first
        /// segment's direction, so it can be extended to search for hits beyond the start.
        /// </summary>
        public Line LineAtStart => _lineAtStart;
        private Line _lineAtEnd;
        /// <summary>
        /// Starts at the chain's end point and points onward in the last segment's direction.
        /// </summary>
        public Line LineAtEnd => _lineAtEnd;
        /// <summary>
        /// Holds the last PolyCurve built by ProduceCurve; nothing else here reads it.
        /// </summary>
        private PolyCurve _curve;
        private int _lineCount;
        private int _curveCount;
        private bool _isValid;
        public Bounds Bounds => _bounds;
        private Bounds _bounds;
        public bool IsPolyCurve => false;
        public bool IsPolyline => true;
        public bool IsMixSegment => false;
        public bool IsValid => _isValid;
        /// <summary>
        /// Indexer straight into the segment list; an index out of range throws as for any List.
        /// </summary>
        public LineSegment this[int i] => Segments[i];
        private List<LineSegment> _segments = new List<LineSegment>();

        #region Constructors
        /// <summary>
        /// Only used by the static Read overload, which fills the instance afterwards; until then
        /// the segment list is empty and the end lines are default.
        /// </summary>
        private PolySegment()
        {

        }

        public PolySegment(LineSegment lineSeg)
        {
            _segments.Add(lineSeg);
            // Uses the segment's Tangent, whereas the list constructor uses the unit tangent of
            // the underlying Line, so end-line length here follows whatever Tangent holds.
            _lineAtStart = new Line(lineSeg.PointAtStart, -lineSeg.Tangent);
            _lineAtEnd = new Line(lineSeg.PointAtEnd, lineSeg.Tangent);
            AssignIntervals();
            _isValid = true;

        }

        /// <summary>
        /// The list must be non-empty, because segments[0] is read right away.
        /// </summary>
        public PolySegment(List<LineSegment> segments)
        {
            _segments.AddRange(segments);
            _lineAtStart = new Line(segments[0].Line.From, -segments[0].Line.UnitTangent);
            _lineAtEnd = new Line(segments.Last().Line.To, segments.Last().Line.UnitTangent);
            AssignIntervals();
            _isValid = true;
        }

        public PolySegment(List<PolySegment> customPolylines)
        {
            // Flattens all segments of the given chains in order; the chains are assumed to meet
            // end to start, as no gap check is made here.
            _segments.AddRange(customPolylines.SelectMany(x => x.Segments));
            _lineAtStart = customPolylines[0].LineAtStart;
            _lineAtEnd = customPolylines.Last().LineAtEnd;

            // Combines the cached bounds of the input chains instead of recomputing from segments,
            // so the inputs' bounds must already be current.
            var bounds = customPolylines[0].Bounds;

            for (int i = 1; i < customPolylines.Count; i++) bounds.Union(customPolylines[i].Bounds);

            _bounds = bounds;
            _isValid = true;
        }
        #endregion



        /// <summary>
        /// Refreshes each segment's own bounds first, then builds the chain bounds from every
        /// segment's min and max corners, so the result encloses all segments.
        /// </summary>
        public void AssignIntervals()
        {
            Segments.ForEach(x => x.AssignIntervals());

            var mins = Segments.Select(x => x.Bounds.min).ToArray();
            var maxs = Segments.Select(x => x.Bounds.max).Concat(mins).ToArray();
            _bounds = new Bounds(maxs);

        }

        public void Transform(Transform xform)
        {
            // Segments are transformed first so the end lines and bounds below can be rebuilt from
            // their new positions; rebuilding them before would keep stale geometry.
            _segments.ForEach(x => x.Transform(xform));
            _lineAtStart = new Line(_segments[0].Line.From, -_segments[0].Line.UnitTangent);
            _lineAtEnd = new Line(_segments.Last().Line.To, _segments.Last().Line.UnitTangent);

            AssignIntervals();
        }

        /// <summary>
        /// Succeeds only when the segments join into exactly one curve within tol and that curve
        /// does not cross itself; on success the result is built from the given segments, not from
        /// the joined curve.
        /// </summary>
        public static bool ProducePolySegmentCurve(List<LineSegment> segments, out PolySegment curveSegmentData, Logger logger, double tol)
        {
            curveSegmentData = null;
            var segmentCurves = segments.Select(x => x.ProduceCurve()).ToArray();
            var joinedCurves = Curve.JoinCurves(segmentCurves, tol);

            if (joinedCurves == null || !joinedCurves.Any())
            {
                logger.AddLog(LogType.Error, 1, "ProducePolySegmentCurve failed: The joined curves are null or empty");
                return false;
            }

            // More than one joined curve means a gap larger than tol somewhere between consecutive
            // segments.
            if (joinedCurves.Length > 1)
            {
                logger.AddLog(LogType.Error, 1, "ProducePolySegmentCurve failed: There are more than 1 joined curves");
                return false;
            }

            // This failure returns false without writing a log entry, unlike the two checks above.
            if (Utils_Curve.CheckSelfIntersection(joinedCurves[0], tol))
                return false;

            curveSegmentData = new PolySegment(segments);
            return true;
        }
        /// <summary>
        /// Builds a fresh PolyCurve on every call by appending one LineCurve per segment in chain
        /// order.
        /// </summary>
        public PolyCurve ProduceCurve()
        {
            var polyCurve = new PolyCurve();
            foreach (LineSegment seg in _segments)
            {
                var lnC = new LineCurve(seg.Line);
                polyCurve.AppendSegment(lnC);
            }

            _curve = polyCurve;

            return _curve;
        }

        #region CurveTrimming Components
        /// <summary>
        /// Reports the closest point and, if it falls on a vertex between two segments, sets
        /// isAtCorner with closestIndex pointing to the first of the two segments at that vertex.
        /// </summary>
        public void ClosestMidPoint(Point3d pt, out int closestIndex, out bool isAtCorner, out Point3d closestPoint)
        {
            closestPoint = ClosestPoint(pt, out ConnectionArgs args);
            closestIndex = args.index;

            if (args.index == 0)
            {
                // At the first segment only its end (Value 1) can be a corner, and only when a
                // second segment follows; Value 0 there is the open start of the chain.
                isAtCorner = args.Value == 1 && Segments.Count > 1;
                return;
            }

            // At the last segment only its start can be a corner; for example with 3 segments and
            // a hit at index 2, Value 0, the index becomes 1 so the corner is between segments 1
            // and 2.
            if (args.index == Segments.Count - 1)
            {
                isAtCorner = args.Value == 0;
                if (isAtCorner)
                {
                    args.index--;
                    closestIndex = args.index;
                }
                return;
            }

            // Interior hit at a segment start, such as index 2 Value 0, is shifted to index 1 so
            // callers can always read this[closestIndex] and this[closestIndex + 1] at a corner.
            closestIndex = args.Value == 0 ? closestIndex - 1 : closestIndex;
            isAtCorner = args.Value == 0 || args.Value == 1;
        }

        /// <summary>
        /// Projects pt onto every segment, clamps the parameter to 0..1 so the point stays on the
        /// finite segment, and keeps the nearest; ties keep the earlier segment because the
        /// comparison is strict.
        /// </summary>
        public Point3d ClosestPoint(Point3d pt, out ConnectionArgs args)
        {
            args = new ConnectionArgs();
            int ind = -1;
            Point3d ptBest = Point3d.Unset;
            double distanceMin = double.PositiveInfinity;

            double bestParam = -1;

            for (int i = 0; i < Segments.Count; i++)
            {
                LineSegment lnSeg = Segments[i];

                double param = lnSeg.Line.ClosestParameter(pt);

                if (param < 0) param = 0;
                else if (param > 1) param = 1;
                Point3d pL = lnSeg.Line.PointAt(param);

                double distance = pL.DistanceTo(pt);
                if (distance < distanceMin)
                {
                    ptBest = pL;
                    distanceMin = distance;
                    bestParam = param;
                    ind = i;
                }
            }

            // Because of the clamping, isTrim is true whenever at least one segment exists; with
            // no segments bestParam stays -1, the index stays -1 and isTrim is false.
            bool isTrim = bestParam >= 0 && bestParam <= 1;
            args = new ConnectionArgs(bestParam, isTrim, ind);

            return ptBest;
        }
        
        /// <summary>
        /// Same nearest-segment search without reporting index or parameter; the true flag limits
        /// each projection to the finite segment.
        /// </summary>
        public Point3d ClosestPoint(Point3d pt)
        {
            Point3d ptBest = Point3d.Unset;
            double distance_min = double.PositiveInfinity;

            foreach (var lnSeg in Segments)
            {
                Point3d pL = lnSeg.Line.ClosestPoint(pt, true);
                double distance = (pL - pt).Length;
                if (distance < distance_min)
                {

                    ptBest = pL;
                    distance_min = distance;
                }
            }

            return ptBest;
        }

        /// <summary>
        /// Decides which side of the chain ptToCheck lies on by comparing its offset from the
        /// closest point with the segment normal, or with the sum of both neighbouring normals at a
        /// corner; as written it always returns true.
        /// </summary>
        public bool IsPointAtTrimSide(Point3d ptToCheck, bool isNormalTrimSide, out bool isAtTrimSide)
        {
            isAtTrimSide = false;

            ClosestMidPoint(ptToCheck, out int closestIndex, out bool isAtCorner, out var closestPoint);

            Vector3d vecPtToCheck = ptToCheck - closestPoint;
            
            // At a corner the two normals are added so the reference points between them, which
            // avoids a wrong side answer for points near the bend.
            Vector3d refVec = isAtCorner ? this[closestIndex].Normal + this[closestIndex + 1].Normal : this[closestIndex].Normal;

            if (!isNormalTrimSide) refVec.Reverse();

            // The angle is measured in the world XY plane and may exceed 180 degrees, so it is
            // folded back into 0 to 180; for example a reference of (0,1,0) and an offset of
            // (1,1,0) give 45 degrees, which is on the trim side.
            double ang = Vector3d.VectorAngle(refVec, vecPtToCheck, Plane.WorldXY);
            ang = RhinoMath.ToDegrees(ang);
            if (ang > 180) ang = 360 - ang;

            isAtTrimSide = ang < 90;


            return true;

        }

        /// <summary>
        /// Not very robust, but works in most cases
        /// </summary>
        public bool IsPointOnCurve(Point3d pt, double tol)
        {
            // Only segments whose bounds contain pt are measured; if none do, minDist stays
            // infinite and the result is false regardless of tol.
            double minDist = double.PositiveInfinity;
            foreach (LineSegment seg in Segments)
            {
                if (seg.Bounds.IsPointInside(pt))
                {
                    double ptDist = seg.Line.DistanceTo(pt, true);
                    if (ptDist < minDist) minDist = ptDist;
                }
            }

            if (minDist < tol) return true;
            return false;
        }

        /// <summary>
        /// Uses the info from the IntersectPolyCurves function to create a point (or intersection point)
        /// </summary>
        public Point3d PointAtConnection(ConnectionArgs connectionArgs, bool isStart)
        {
            Point3d pt = Point3d.Unset;
            // Returns Point3d.Unset for uninitialized args or an index outside the segment list.
            if (!connectionArgs.isInitialized || (connectionArgs.index < 0 || connectionArgs.index >= Segments.Count)) return pt;

            // A trim location is valid on any segment, while a non-trim location is an extension
            // point and is accepted only on the first segment for a start or on the last segment
            // for an end.
            if (connectionArgs.isTrim) pt = this[connectionArgs.index].Line.PointAt(connectionArgs.Value);

            else if (isStart)
            {
                if (connectionArgs.index != 0) return Point3d.Unset;
                pt = this[connectionArgs.index].Line.PointAt(connectionArgs.Value);
            }

            else
            {
                if (connectionArgs.index != Segments.Count - 1) return Point3d.Unset;
                pt = this[connectionArgs.index].Line.PointAt(connectionArgs.Value);
            }

            return pt;
        }

        /// <summary>
        /// Splits into two new chains at args; fails for uninitialized or non-trim args and for the
        /// very start or very end of the chain, where one side would be empty.
        /// </summary>
        public bool Split(ConnectionArgs args, out PolySegment polyline0, out PolySegment polyline1)
        {
            polyline0 = null;
            polyline1 = null;

            // Sanity Check
            if (!args.isInitialized)
                return false;

            // Line Param Validity Check
            if (!args.isTrim)
                return false;

            // ConnectionArgs Validity Check (not at Start and not at End)
            if (args.Value == 0 && args.index == 0)
                return false;

            // With 3 segments, index 2 and Value 1 is the chain end and is rejected here.
            if (args.Value == 1 && args.index == Segments.Count - 1)
                return false;

            // ConnectionArgs Validity Check (if index is at mid, move to next segment if (index > 0), otherwise return)
            if (args.Value == 0)
            {
                // A split at a segment start is rewritten as a split at the previous segment's
                // end, so the Value 1 branch below handles every vertex split; index 0 with Value
                // 0 was already rejected above.
                args.index--;
                args.Value = 1;
            }

            List<LineSegment> seg0;
            List<LineSegment> seg1;

            // Split at Mid Plane Point
            if (args.Value == 1)
            {
                // Vertex split: for index 1 on a 3-segment chain, the first part keeps segments 0
                // and 1 and the second keeps segment 2, so no segment is cut.
                seg0 = Segments.Take(args.index + 1).ToList();
                seg1 = Segments.Skip(args.index + 1).ToList();

            }

            // Split at Randome Interior Point
            else
            {
                // Interior split: the segment at index is cut in two; its first half ends the
                // first chain and its second half starts the second, while the other segments are
                // shared with this chain rather than duplicated.
                this[args.index].Split(args, out LineSegment seg0Last, out LineSegment seg1First);
                seg0 = Segments.Take(args.index).Append(seg0Last).ToList();
                seg1 = Segments.Skip(args.index + 1).Prepend(seg1First).ToList();
            }

            // Result return
            polyline0 = new PolySegment(seg0);
            polyline1 = new PolySegment(seg1);

            return true;
        }

        #endregion

        #region Operations
        /// <summary>
        /// Joins only if the chain end and the new segment start lie within tol; a gap under tol is
        /// kept, not closed.
        /// </summary>
        public bool AppendSegment(LineSegment lineSeg, double tol)
        {
            // Check Mod : Connection is possible
            if (PointAtEnd.DistanceTo(lineSeg.PointAtStart) > tol)
                return false;

            // A duplicate is stored, while the bounds below are computed from the caller's
            // segment, which has the same geometry.
            Segments.Add(lineSeg.Duplicate());
            _lineAtEnd = new Line(lineSeg.PointAtEnd, lineSeg.Tangent);

            lineSeg.AssignIntervals();
            Bounds.Union(lineSeg.Bounds);

            return true;
        }

        /// <summary>
        /// Mirror of AppendSegment at the chain start: the new segment's end must meet the current
        /// start within tol.
        /// </summary>
        public bool PrependSegment(LineSegment lineSeg, double tol)
        {
            // Check Mod : Connection is possible
            if (PointAtStart.DistanceTo(lineSeg.PointAtEnd) > tol)
                return false;

            Segments.Insert(0, lineSeg.Duplicate());
            _lineAtStart = new Line(lineSeg.PointAtStart, -lineSeg.Tangent);

            lineSeg.AssignIntervals();
            Bounds.Union(lineSeg.Bounds);

            return true;
        }

        /// <summary>
        /// Appends duplicates of all of the other chain's segments and takes over its end line, so
        /// the other chain stays independent of this one.
        /// </summary>
        public bool AppendPolySegment(PolySegment polyline, double tol)
        {
            // Check Mod : Connection is possible
            if (PointAtEnd.DistanceTo(polyline.PointAtStart) > tol)
                return false;

            var polylineDup = polyline.Duplicate();
            Segments.AddRange(polylineDup.Segments);
            _lineAtEnd = polylineDup.LineAtEnd;

            Bounds.Union(polylineDup.Bounds);

            return true;
        }

        public bool PrependPolySegment(PolySegment polyline, double tol)
        {
            // Check Mod : Connection is possible
            if (PointAtStart.DistanceTo(polyline.PointAtEnd) > tol)
                return false;

            var polylineDup = polyline.Duplicate();
            Segments.InsertRange(0, polylineDup.Segments);
            _lineAtStart = polylineDup.LineAtStart;

            Bounds.Union(polylineDup.Bounds);

            return true;
        }

        /// <summary>
        /// The list must be non-empty, since its first segment is checked for the connection.
        /// </summary>
        public bool AppendSegments(List<LineSegment> segments, double tol)
        {
            // Check Mod : Connection is possible
            if (PointAtEnd.DistanceTo(segments[0].PointAtStart) > tol)
                return false;

            var segDup = segments.Select(x => x.Duplicate());
            Segments.AddRange(segDup);
            // The new end line is taken from the last stored segment, which is the duplicate of
            // the last appended one.
            _lineAtEnd = new Line(Segments.Last().PointAtEnd, Segments.Last().Tangent);

            foreach (var seg in segments)
            {
                seg.AssignIntervals();
                Bounds.Union(seg.Bounds);

            }

            return true;
        }

        /// <summary>
        /// The list must be non-empty, since its last segment is checked against the chain start.
        /// </summary>
        public bool PrependSegments(List<LineSegment> segments, double tol)
        {
            // Check Mod : Connection is possible
            if (PointAtStart.DistanceTo(segments.Last().PointAtEnd) > tol)
                return false;

            var segDup = segments.Select(x => x.Duplicate());
            Segments.InsertRange(0, segDup);
            _lineAtStart = new Line(segments[0].PointAtStart, -segments[0].Tangent);

            foreach (var seg in segments)
            {
                seg.AssignIntervals();
                Bounds.Union(seg.Bounds);
            }

            return true;
        }

        /// <summary>
        /// Creates and returns a duplicate of this polyline.
        /// </summary>
        public PolySegment Duplicate()
        {
            // Each segment is duplicated, so transforming or trimming the copy leaves this chain
            // unchanged; end lines and bounds are rebuilt by the list constructor.
            var seg = Segments.Select(x => x.Duplicate()).ToList();
            return new PolySegment(seg);

        }

        #endregion

        #region Serializations
        /// <summary>
        /// Writes all data from this polyline into a GH_IWriter stream.
        /// </summary>
        public bool Write(GH_IWriter writer)
        {

            // The count is written before the chunks because Read uses it to know how many indexed
            // chunks to look for.
            writer.SetInt32("Count", Segments.Count);

            for (int i = 0; i < Segments.Count; i++)
            {
                // One sub-chunk per segment, all named Segments and told apart by their index i.
                var subChunk = writer.CreateChunk("Segments", i);
                if (!this[i].Write(subChunk))
                    return false;
            }

            return true;

        }

        /// <summary>
        /// Attempts to read all the data from this Polyline from a GH_IRead stream.
        /// </summary>
        public bool Read(GH_IReader reader)
        {
            // Each chunk must hold an IsLine flag; only line segments can be read, and any other
            // kind throws NotImplementedException.
            int count = reader.GetInt32("Count");

            var segments = new List<LineSegment>();

            for (int i = 0; i < count; i++)
            {
                var subChunk = reader.FindChunk("Segments", i);

                if (subChunk.GetBoolean("IsLine"))
                {
                    var seg_i = new LineSegment();
                    // A failing segment read returns false before _segments is replaced, so the
                    // instance keeps its previous segments.
                    if (!seg_i.Read(subChunk))
                        return false;

                    segments.Add(seg_i);
                }

                else
                {
                    throw new NotImplementedException("Other segment types are not yet supported.");
                }

            }

            // A stored count of zero leaves segments empty, and segments[0] then throws.
            _segments = segments;
            _lineAtStart = new Line(segments[0].Line.From, -segments[0].Line.UnitTangent);
            _lineAtEnd = new Line(segments.Last().Line.To, segments.Last().Line.UnitTangent);

            AssignIntervals();
            return true;

        }

        /// <summary>
        /// Ignores the success flag of the instance Read, so a failed read still yields a non-null
        /// polyline.
        /// </summary>
        public static void Read(GH_IReader reader, out PolySegment polyline)
        {
            polyline = new PolySegment();
            polyline.Read(reader);
        }
        #endregion

        #region Trimming Operations
        #region Sub-Segment Operations

        /// <summary>
        /// Reverses the Polyline.
        /// </summary>
        public void Reverse()
        {
            // Each segment is flipped before the list order is reversed, so the result runs from
            // the old end to the old start with consistent directions.
            foreach (var seg in Segments)
                seg.Reverse();

            // The two end lines are only swapped, not recomputed, because each already points
            // outward from the point that becomes the new start or end.
            var temp = LineAtEnd;
            _lineAtEnd = LineAtStart;
            _lineAtStart = temp;

            Segments.Reverse();
        }

        /// <summary>
        /// Trims this line base on the supplied ConnectionArgs.
        /// !isStart : All Segments and Lines after the provided connectionArgs are removed, making this line end at the supplied ConnectionArgs.
        /// isStart : All Segments and Lines before the provided connectionArgs are removed. It makes this line start at the supplied ConnectionArgs. 
        /// </summary>
        public bool PerformConnection(ConnectionArgs trimArgs, bool isStart)
        {
            // Sanity Check
            if (!trimArgs.isInitialized || (trimArgs.index < 0 || trimArgs.index >= Segments.Count))
                return false;

            // Move ConnectionArgs to Segment which it is a part to.
            if (isStart && trimArgs.Value == 1 && trimArgs.index < Segments.Count - 1)
            {
                trimArgs.index++;
                trimArgs.Value = 0;
            }

            // Likewise an end cut at the start of segment i moves to the end of segment i-1.
            if (!isStart && trimArgs.Value == 0 && trimArgs.index > 0)
            {
                trimArgs.index--;
                trimArgs.Value = 1;
            }

            // Perform connection within the Line Segment.
            this[trimArgs.index].PerformConnection(trimArgs, isStart);

            // For example with 4 segments, isStart, index 1 and Value 1: the cut moves to index 2
            // Value 0, segment 2 is trimmed, and segments 0 and 1 are removed, leaving 2 segments.
            if (isStart)
            {
                Segments.RemoveRange(0, trimArgs.index);
                _lineAtStart = new Line(this[0].Line.From, -this[0].Line.UnitTangent);

            }
            else
            {
                // Keeps segments 0 through index; the count removed is everything after index.
                Segments.RemoveRange(trimArgs.index + 1, Segments.Count - trimArgs.index - 1);
                _lineAtEnd = new Line(Segments.Last().Line.To, Segments.Last().Line.UnitTangent);

            }

            AssignIntervals();

            return true;
        }

        /// <summary>
        /// Trims this line base on the supplied ConnectionArgs.
        /// Removes the segments from 0 - startArgs.index and removes the segments from endArgs.segment - end.
        /// Requires startArgs and endArgs to be less and greater than equal to 0 and Segment Count respectively.
        /// </summary>
        public bool PerformConnection(ConnectionArgs startArgs, ConnectionArgs endArgs)
        {
            // Sanity Check
            if (!startArgs.isInitialized || (startArgs.index < 0 || startArgs.index >= Segments.Count))
                return false;

            if (!endArgs.isInitialized || (endArgs.index < 0 || endArgs.index >= Segments.Count))
                return false;

            // Sort Start and End Args
            if (startArgs.CompareTo(endArgs) > 0)
            {
                var temp = startArgs;
                startArgs = endArgs;
                endArgs = temp;
            }

            // Move ConnectionArgs to Segment which it is a part to.
            if (startArgs.Value == 1 && startArgs.index < Segments.Count - 1)
            {
                startArgs.index++;
                startArgs.Value = 0;
            }

            if (endArgs.Value == 0 && endArgs.index > 0)
            {
                endArgs.index--;
                endArgs.Value = 1;
            }

            // Perform connection within the Line Segment.
            if (startArgs.index == endArgs.index)
            {
                this[startArgs.index].PerformConnection(startArgs, endArgs);
                _segments = new List<LineSegment> { this[startArgs.index] };
            }
            else
            {
                this[startArgs.index].PerformConnection(startArgs, true);
                this[endArgs.index].PerformConnection(endArgs, false);
                // The tail is removed before the head so that startArgs.index still points to the
                // right segment; removing the head first would shift endArgs.index.
                Segments.RemoveRange(endArgs.index + 1, Segments.Count - endArgs.index - 1);
                Segments.RemoveRange(0, startArgs.index);
            }

            // Bounds are recomputed before the end lines, and both come from the trimmed segments.
            AssignIntervals();
            _lineAtStart = new Line(this[0].Line.From, -this[0].Line.UnitTangent);
            _lineAtEnd = new Line(Segments.Last().Line.To, Segments.Last().Line.UnitTangent);

            return true;
        }

        /// <summary>
        /// Returns an instance of a trimmed line base on the supplied ConnectionArgs.
        /// !isStart : A new line is returned which contains all the segments and lines after the provided connectionArgs, making this line end at the supplied ConnectionArgs.
        /// isStart : A new line is returned which contains all the segments and lines before the provided connectionArgs. It makes this line start at the supplied ConnectionArgs. 
        /// </summary>
        public PolySegment PerformConnectionOnDuplicate(ConnectionArgs trimArgs, bool isStart)
        {
            // Sanity Check
            if (!trimArgs.isInitialized || (trimArgs.index < 0 || trimArgs.index >= Segments.Count))
                return null;

            // Move ConnectionArgs to Segment which it is a part to.
            if (isStart && trimArgs.Value == 1 && trimArgs.index < Segments.Count - 1)
            {
                trimArgs.index++;
                trimArgs.Value = 0;
            }

            if (!isStart && trimArgs.Value == 0 && trimArgs.index > 0)
            {
                trimArgs.index--;
                trimArgs.Value = 1;
            }

            if (isStart)
            {
                // For example with 5 segments and index 2, GetRange takes segments 2, 3 and 4.
                int lineCount = Segments.Count - trimArgs.index;

                var segs = Segments.GetRange(trimArgs.index, lineCount).Select(x => x.Duplicate()).ToList();
                segs.First().PerformConnection(trimArgs, true);

                return new PolySegment(segs);
            }
            else
            {
                // Keeps segments 0 through index, then trims the duplicate of the last one at the
                // cut.
                var segs = Segments.GetRange(0, trimArgs.index + 1).Select(x => x.Duplicate()).ToList();
                segs.Last().PerformConnection(trimArgs, false);

                return new PolySegment(segs);
            }
        }

        /// <summary>
        /// Returns an instance of a trimmed line base on the supplied ConnectionArgs.
        /// A new line is returned which contains all the segments and lines between the provided connectionArgs, making this line end at the supplied ConnectionArgs.
        /// </summary>
        public PolySegment PerformConnectionOnDuplicate(ConnectionArgs startArgs, ConnectionArgs endArgs)
        {
            // Sanity Check
            if (!startArgs.isInitialized || (startArgs.index < 0 || startArgs.index >= Segments.Count))
                return null;

            if (!endArgs.isInitialized || (endArgs.index < 0 || endArgs.index >= Segments.Count))
                return null;

            // Sort Start and End Args
            if (startArgs.CompareTo(endArgs) > 0)
            {
                var temp = startArgs;
                startArgs = endArgs;
                endArgs = temp;
            }

            // Move ConnectionArgs to Segment which it is a part to.
            if (startArgs.Value == 1 && startArgs.index < Segments.Count - 1)
            {
                startArgs.index++;
                startArgs.Value = 0;
            }

            if (endArgs.Value == 0 && endArgs.index > 0)
            {
                endArgs.index--;
                endArgs.Value = 1;
            }

            // Perform connection within the Line Segment.
            List<LineSegment> subSegs;

            if (startArgs.index == endArgs.index)
            {
                var segn = this[startArgs.index].Duplicate();
                subSegs = new List<LineSegment> { segn };
                segn.PerformConnection(startArgs, endArgs);
            }
            else
            {
                // Takes the inclusive range from start to end index, trimming the first duplicate
                // at its start and the last at its end.
                subSegs = Segments.GetRange(startArgs.index, endArgs.index - startArgs.index + 1).Select(x => x.Duplicate()).ToList();
                subSegs.First().PerformConnection(startArgs, true);
                subSegs.Last().PerformConnection(endArgs, false);
            }

            return new PolySegment(subSegs);

        }
        #endregion

        #region Intersections and Connections

        /// <summary>
        /// Compares two polylines to see if it intersects. If it does, it returns two connectionArgs.
        /// Uses Line-Line Intersection in OBJECT SPACE.
        /// Allows mid part connection.
        /// </summary>
        public static bool IntersectPolyCurves(PolySegment connectingPolyCurve, PolySegment cuttingPolyCurve, bool isConnectingStart, out ConnectionArgs connectingArgs, out ConnectionArgs cuttingArgs)
        {
            // Finds where the connecting chain's first or last segment crosses any cutting
            // segment, keeping the hit whose parameter is closest to the chosen end; returns false
            // if nothing is hit.
            connectingArgs = new ConnectionArgs();
            cuttingArgs = new ConnectionArgs();

            if (connectingPolyCurve == null || cuttingPolyCurve == null)
                throw new NotImplementedException("Non-Linear intersections hasn't been solved yet!");

            // Only the end segment of the connecting chain is tested, so crossings farther along
            // that chain are ignored.
            var seg0 = isConnectingStart ? connectingPolyCurve.Segments.First() : connectingPolyCurve.Segments.Last();
            double param = isConnectingStart ? 0 : 1;

            double bestDistance = double.PositiveInfinity;

            for (int i = 0; i < cuttingPolyCurve.Segments.Count; i++)
            {
                var seg1 = cuttingPolyCurve[i];

                // The bounds test is a cheap filter run before the exact line-to-line connection.
                if (Bounds.DoBoundsIntersect(seg0, seg1.Bounds) && LineSegment.ConnectSegments(seg0, seg1, true, out var connectionArgs0, out var connectionArgs1))
                {
                    // bestDistance is the distance in segment parameter from the chosen end (0 for
                    // start, 1 for end), so the hit closest to that end wins across all cutting
                    // segments.
                    double distanceFromEnd = Math.Abs(param - connectionArgs0.Value);
                    if(distanceFromEnd < bestDistance)
                    {
                        // The segment-level result carries no chain position, so the indices are
                        // set here as in the other connect methods.
                        connectionArgs0.index = isConnectingStart ? 0 : connectingPolyCurve.Segments.Count - 1;
                        connectionArgs1.index = i;
                        connectingArgs = connectionArgs0;
                        cuttingArgs = connectionArgs1;
                        bestDistance = distanceFromEnd;
                    }
                }
            }
            return connectingArgs.isInitialized;
        }

        /// <summary>
        /// Tests only the chosen end segment of each chain and passes the end flags and tol on to
        /// LineSegment.ConnectSegments; on success the chain indices are filled in here.
        /// </summary>
        public static bool ConnectPolyCurvesAtEnds(PolySegment polyCurve0, PolySegment polyCurve1, bool isStart0, bool isStart1, double tol, out ConnectionArgs args0, out ConnectionArgs args1)
        {
            args0 = new ConnectionArgs();
            args1 = new ConnectionArgs();

            if (polyCurve0 == null || polyCurve1 == null)
                throw new NotImplementedException("Non-Linear intersections hasn't been solved yet!");

            int index0 = isStart0 ? 0 : polyCurve0.Segments.Count - 1;
            int index1 = isStart1 ? 0 : polyCurve1.Segments.Count - 1;
            var seg0 = polyCurve0[index0];
            var seg1 = polyCurve1[index1];

            bool doIntersect = LineSegment.ConnectSegments(seg0, seg1, isStart0, isStart1, tol, out args0, out args1);

            if (!doIntersect) return false;

            args0.index = index0;
            args1.index = index1;
            return true;
        }

        /// <summary>
        /// Connects the supplied polyline to this polyline after performing the requisite checks.
        /// TheConnection stops at the very first (closest) intersection hit on this polyline.
        /// </summary>
        public static bool ConnectPolyCurve(PolySegment connectingCurve, PolySegment cuttingCurve, bool isConnectStart, bool isCuttingStart, bool isNormalTrimDirection, double tol, out ConnectionArgs connectedSegmentArg, out ConnectionArgs cuttingCurveArgs)
        {
            connectedSegmentArg = new ConnectionArgs();
            cuttingCurveArgs = new ConnectionArgs();

            if (connectingCurve == null || cuttingCurve == null)
                throw new NotImplementedException("Non-Linear intersections hasn't been solved yet!");

            // The search origin is placed at the chosen end of the cutting chain, index 0 with
            // Value 0 or the last index with Value 1, so the scan covers the whole cutting chain
            // from that end.
            var prevArgs = isCuttingStart ? new ConnectionArgs(0, false, 0) : new ConnectionArgs(1, false, cuttingCurve.Segments.Count - 1);
            // Starting from the cutting start means walking toward its end, and the reverse.
            var towardsEnd = isCuttingStart;

            return ConnectPolyCurve(connectingCurve, cuttingCurve, isConnectStart, isNormalTrimDirection, prevArgs, towardsEnd, tol, out connectedSegmentArg, out cuttingCurveArgs);
        }

        /// <summary>
        /// Connects the supplied polyline to this polyline after performing the requisite checks.
        /// The Connection stops at the very first intersection hit on this polyline, after the respective previousArgs.
        /// </summary>
        public static bool ConnectPolyCurve(PolySegment connectingCurve, PolySegment cuttingCurve, bool isStart, bool isNormalTrimDirection, ConnectionArgs previousArgs, bool towardsEnd, double tol, out ConnectionArgs connectedSegmentArg, out ConnectionArgs cuttingCurveArgs)
        {
            connectedSegmentArg = new ConnectionArgs();
            cuttingCurveArgs = new ConnectionArgs();

            if (connectingCurve == null || cuttingCurve == null)
                throw new NotImplementedException("Non-Linear intersections hasn't been solved yet!");

            // Determine Index and Connecting Points based on "isStart" argument.
            int index;
            LineSegment seg;
            Point3d pt;

            if (isStart)
            {
                index = 0;
                seg = connectingCurve[index];
                pt = seg.PointAtStart;
            }

            else
            {
                index = connectingCurve.Segments.Count - 1;
                seg = connectingCurve[index];
                pt = seg.PointAtEnd;
            }

            // Determine whether point lies at the cuttingCurve's trim side.
            if (!cuttingCurve.IsPointAtTrimSide(pt, isNormalTrimDirection, out bool isPointAtTrimSide))
                return false;

            // Settle the rules as to what should the nextIntersection command or compare to, when deciding to change the end connection args.
            Func<double, double, bool> nextIntersectionHitRule;
            double bestValue;
            // Start on the trim side or end off it keeps the smallest connecting parameter; the
            // other two cases keep the largest, starting from the matching infinity so the first
            // valid hit always replaces it.
            if ((isStart && isPointAtTrimSide) || (!isStart && !isPointAtTrimSide))
            {
                nextIntersectionHitRule = (prevParam, thisParam) => thisParam < prevParam;
                bestValue = double.PositiveInfinity;
            }

            else
            {
                nextIntersectionHitRule = (prevParam, thisParam) => thisParam > prevParam;
                bestValue = double.NegativeInfinity;
            }

            // Data Collection
            var indexToCheck = towardsEnd ? Enumerable.Range(previousArgs.index, cuttingCurve.Segments.Count - previousArgs.index).ToArray() : Enumerable.Range(0, previousArgs.index + 1).Reverse().ToArray();

            // On the trim side the end segment itself is intersected with each cutter; all cutters
            // in range are scanned, and the best parameter wins, with ties keeping the first
            // found.
            if (isPointAtTrimSide)
            {
                foreach (int cutterIndex in indexToCheck)
                {
                    LineSegment cutter = cuttingCurve[cutterIndex];

                    if (Bounds.DoBoundsIntersect(seg, cutter.Bounds) && LineSegment.ConnectSegments(seg, cutter, true, out ConnectionArgs args0, out ConnectionArgs args1) && nextIntersectionHitRule.Invoke(bestValue, args0.Value))
                    {

                        args1.index = cutterIndex;
                        args0.index = index;

                        connectedSegmentArg = args0;
                        cuttingCurveArgs = args1;

                        bestValue = args0.Value;
                    }

                }
            }

            else
            {

                // Off the trim side the segment is extended from the chosen end by tol-based
                // extension, with a bounds pre-check on the extension before the exact test.
                foreach (int cutterIndex in indexToCheck)
                {
                    LineSegment cutter = cuttingCurve[cutterIndex];

                    if (cutter.CheckExtensionHitsBounds(seg, isStart) && LineSegment.ConnectByExtension(seg.Line, cutter, isStart, tol, out ConnectionArgs args0, out ConnectionArgs args1) && nextIntersectionHitRule.Invoke(bestValue, args0.Value))
                    {

                        args1.index = cutterIndex;
                        args0.index = index;

                        connectedSegmentArg = args0;
                        cuttingCurveArgs = args1;

                        bestValue = args0.Value;
                    }

                }

            }

            // False when no cutter in range produced an accepted hit.
            if (!connectedSegmentArg.isInitialized) return false;
            return true;
        }

        #endregion
        #endregion
    }
}
