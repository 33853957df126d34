/*
 * Offsets each line of a chain, repeatedly trims and joins neighbouring pieces, applies the final
 * connections and builds a PolySegment, logging warnings when end segments vanish or gaps appear.
 */
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace MiveMex;

public static class Utils_PolySegment
{
    public static bool OffsetCurve(List<Line> lines, bool isClosed, double distance, out PolySegment offsetPolySegmentCurve, Logger logger, double tol)
    {
        offsetPolySegmentCurve = null;
        // Return a copy when distance = 0 is given. 
        if (distance == 0)
        {
            // A zero distance skips offsetting and rebuilds the curve from the original lines.
            return PolySegment.ProducePolySegmentCurve(lines.Select(x => new LineSegment(x)).ToList(), out offsetPolySegmentCurve, logger, tol);
        }

        // Offset the segments
        List<LineSegment> segs = new List<LineSegment>();
        foreach (Line line in lines)
        {
            var newSeg = new LineSegment(LineSegment.OffsetSingleLine(line, distance));
            segs.Add(newSeg);
        }

        // Snapshot of the original order: segs may shrink while connecting, and indices in this
        // copy measure the gaps afterwards.
        List<LineSegment> offsetSegs = new List<LineSegment>(segs);

        LineSegment first = segs.First();
        LineSegment last = segs.Last();

        // Connect subsequent segments
        int iterationCount = 0;
        int itemsCount = segs.Count;
        List<ConnectionArgs> from;
        List<ConnectionArgs> to;

        // Stops when a pass reports nothing to connect or after as many passes as there were
        // segments; from and to hold the last pass's connections, indexed in step with segs.
        while (LineSegment.ConnectChainedSegments(segs, isClosed, tol, out from, out to) && iterationCount < itemsCount)
        {
            iterationCount++;
        }

        if (!isClosed)
        {
            if (segs.First() != first)
                logger.AddLog(LogType.Warning, 2, "First segment was removed during offset.");

            if (segs.Last() != last)
                logger.AddLog(LogType.Warning, 2, "Last segment was removed during offset.");

        }

        for (var i = 0; i < segs.Count; i++)
        {
            segs[i].PerformConnection(from[i], to[i]);
        }

        // Detect outlier segments
        int startIndex = offsetSegs.IndexOf(segs.First());

        for (var i = 0; i < segs.Count - 1; i++)
        {
            int endIndex = offsetSegs.IndexOf(segs[i + 1]);
            // Neighbours at snapshot indices 1 and 4 give 3, which means two segments between them
            // were dropped.
            if (endIndex - startIndex >= 3)
            {
                logger.AddLog(LogType.Warning, 2, $"Invalid consecutive segments: {startIndex},{endIndex}. Offset distance is {distance}.");
            }
            startIndex = endIndex;
        }

        return PolySegment.ProducePolySegmentCurve(segs, out offsetPolySegmentCurve, logger, tol);
    }
}
