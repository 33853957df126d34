/*
 * Builds a layered 2D wall from a base curve. GetWallThicknesses turns comma-separated thickness
 * texts into layer thicknesses and running offset distances. ProduceWall2d merges and flattens the
 * base curve into line chords, offsets them once per distance and constructs the wall.
 * ProduceBreps then closes each layer between two neighbouring offset curves and its end curves
 * into one planar brep with a material and colour. The WallEnds objects, created in SetProperties,
 * steer SplitEndCurves through their DoesIntersect flag and temporary end segments, so they must
 * exist before ProduceBreps. Corner regions, wall ends and bounds are never serialized; they are
 * rebuilt on construction, on Transform and after Read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using MiveMex.Architecture;
using MiveMex.Geometry;
using MiveMex.GH_Custom;
using static MiveMex.GH_Custom.Serialization;
using MiveMex.Utils;
using GH_IO.Serialization;

namespace MiveMex
{
  /// <summary>
  /// A basic 2d wall data class
  /// </summary>
  public class Wall2d : IBounds, ILogger, IDalravioGeometry<Wall2d>
  {
    #region Classes
    /// <summary>
    /// Tool class for eliminating the corners in the clipping box
    /// </summary>
    private class CornerRegion
    {
      /// <summary>
      /// Marks a cap region built at a free end of the curve rather than at a joint between two
      /// segments.
      /// </summary>
      public bool isEnd;
      /// <summary>
      /// The region's non-horizontal edges, each oriented upward (FromY ≤ ToY) and sorted by FromY,
      /// which is the form CheckInside scans.
      /// </summary>
      public Line[] lines;
      /// <summary>
      /// The four corners in a fixed order; Equals compares them position by position.
      /// </summary>
      public Point3d[] pts;
      public Bounds bounds;

      /// <summary>
      /// Produce clipping box corners from two adjacent segments and distance
      /// </summary>
      /// <param name="prevSegment"></param>
      /// <param name="nextSegment"></param>
      /// <param name="distance"></param>
      public CornerRegion(Curve prevSegment, Curve nextSegment, double distance)
      {
        isEnd = false;

        // Both normals are scaled to the offset distance, so pt0 + v1 and pt0 + v2 are the offset
        // points at the joint on each segment.
        Vector3d v1 = Utils_Curve.UnitNormalAtEnd(prevSegment) * distance;
        Vector3d v2 = Utils_Curve.UnitNormalAtStart(nextSegment) * distance;
        Vector3d bisector = v1 + v2;
        bisector.Unitize();
        // Scaling the unit bisector by distance / cos(half angle) makes its projection onto each
        // normal equal distance, so pt0 + bisector is the mitred corner where both offsets meet.
        // For normals 90° apart the half angle is 45°, cos ≈ 0.7071, and the bisector is about
        // 1.414 × distance long.
        var cosine = Math.Cos(Vector3d.VectorAngle(v1, bisector));
        bisector *= distance / cosine;
        // When the bisector leans forward along the next segment's start tangent (angle under
        // 90°), the bisector and both normals are reversed together, so the region is built on the
        // side that points back against that tangent.
        if (Vector3d.VectorAngle(nextSegment.TangentAtStart, bisector) < Utils_Math.HalfPi)
        {
          bisector.Reverse();
          v1.Reverse();
          v2.Reverse();
        }

        var pt0 = prevSegment.PointAtEnd;
        // Point order is pt0, its two offset points, then the mitre point; the edges below pair
        // 0–1, 0–2, 1–3 and 2–3, so the quadrilateral runs 0, 1, 3, 2.
        pts = new Point3d[] { pt0, pt0 + v1, pt0 + v2, pt0 + bisector };
        bounds = new Bounds(pts);
        var secLines = new List<Line>();
        // An edge whose ends share a Y value is horizontal and cannot cross a horizontal scan line
        // at one point, so it is left out.
        if (pts[0].Y != pts[1].Y)
          secLines.Add(new Line(pts[0], pts[1]));
        if (pts[0].Y != pts[2].Y)
          secLines.Add(new Line(pts[0], pts[2]));
        if (pts[1].Y != pts[3].Y)
          secLines.Add(new Line(pts[1], pts[3]));
        if (pts[2].Y != pts[3].Y)
          secLines.Add(new Line(pts[2], pts[3]));
        for (int i = 0; i < secLines.Count; i++)
        {
          Line line = secLines[i];
          // Line is a struct, so the flipped local copy has to be written back into the list.
          if (line.FromY > line.ToY)
            line.Flip();
          secLines[i] = line;
        }

        lines = secLines.OrderBy(x => x.FromY).ToArray();
      }

      /// <summary>
      /// Produce clipping box corners based on a curve at the end and distance
      /// </summary>
      /// <param name="endSegment"></param>
      /// <param name="distance"></param>
      public CornerRegion(Curve endSegment, double distance, bool isStart)
      {
        isEnd = true;

        Vector3d v;
        Vector3d width;
        Point3d start;
        // At the start the width vector is the reversed start tangent, so the cap extends backward
        // past the curve; at the end it extends forward. The tangents are unit vectors, so the cap
        // is distance long and 2 × distance across.
        if (isStart)
        {
          v = Utils_Curve.UnitNormalAtStart(endSegment) * distance;
          width = -endSegment.TangentAtStart * distance;
          start = endSegment.PointAtStart;
        }
        else
        {
          v = Utils_Curve.UnitNormalAtEnd(endSegment) * distance;
          width = endSegment.TangentAtEnd * distance;
          start = endSegment.PointAtEnd;
        }

        var pt0 = start + v;
        var pt1 = start - v;
        // pt0 and pt1 sit distance to either side of the end point, and the far pair is shifted by
        // width; the same edge pairing again traces 0, 1, 3, 2.
        pts = new Point3d[] { pt0, pt1, pt0 + width, pt1 + width };
        bounds = new Bounds(pts);
        var secLines = new List<Line>();
        if (pts[0].Y != pts[1].Y)
          secLines.Add(new Line(pts[0], pts[1]));
        if (pts[0].Y != pts[2].Y)
          secLines.Add(new Line(pts[0], pts[2]));
        if (pts[1].Y != pts[3].Y)
          secLines.Add(new Line(pts[1], pts[3]));
        if (pts[2].Y != pts[3].Y)
          secLines.Add(new Line(pts[2], pts[3]));
        for (int i = 0; i < secLines.Count; i++)
        {
          Line line = secLines[i];
          if (line.FromY > line.ToY)
            line.Flip();
          secLines[i] = line;
        }

        lines = secLines.OrderBy(x => x.FromY).ToArray();
      }

      /// <summary>
      /// <para>Check if a point in the clipping box corner region.</para>
      /// </summary>
      /// <param name="pt"></param>
      /// <param name="tol"></param>
      /// <returns></returns>
      public bool CheckInside(Point3d pt, double tol)
      {
        // Exactly two edges must span pt.Y; any other count throws, including a point whose Y lies
        // outside the region's Y range, where none are found.
        var intersects = lines.Where(x => x.FromY <= pt.Y && x.ToY >= pt.Y).ToArray();
        if (intersects.Length != 2)
          throw new Exception("CurveRegion.CheckInside intersection line count is not equal to 2!");

        var l1 = intersects[0];
        var l2 = intersects[1];

        // This is a horizontal line through pt. The intersections are unbounded, so crossing1 and
        // crossing2 are signed positions along it measured from pt.
        var scanLine = new Line(pt, Vector3d.XAxis);

        Intersection.LineLine(scanLine, l1, out var crossing1, out var edgeParam, tol, false);
        Intersection.LineLine(scanLine, l2, out var crossing2, out edgeParam, tol, false);
        // pt is inside when the two crossings lie on opposite sides of it or one coincides with
        // it, so points on an edge count as inside. Crossings at −2 and +3 give true; crossings at
        // 1 and 4 give false.
        if ((crossing1 <= 0 && crossing2 >= 0) || (crossing1 >= 0 && crossing2 <= 0))
          return true;

        return false;
      }

      /// <summary>
      /// Produce 2 * (curveCount - 1) clipping box corners from a polyline and distance
      /// </summary>
      /// <param name="midCurve"></param>
      /// <param name="distance"></param>
      /// <returns></returns>
      public static List<CornerRegion> ProduceCornerRegions(PolyCurve midCurve, double distance)
      {
        // A curve of n segments gets one joint region per pair of neighbours (n − 1), plus two
        // more added below, giving n + 1 regions; three segments give four.
        var cornerRegions = new List<CornerRegion>();
        var midSegments = midCurve.DuplicateSegments();
        var segmentCount = midSegments.Length;
        for (int i = 0; i < segmentCount - 1; i++)
        {
          var prevSegment = midSegments[i];
          var nextSegment = midSegments[i + 1];
          var corner = new CornerRegion(prevSegment, nextSegment, distance);
          cornerRegions.Add(corner);
        }

        // An open curve gets a cap region at each end, the start cap first and the end cap last,
        // so the list follows the curve.
        if (!midCurve.IsClosed)
        {
          var seg1 = midSegments.First();
          var seg2 = midSegments.Last();
          var endCorner1 = new CornerRegion(seg1, distance, true);
          var endCorner2 = new CornerRegion(seg2, distance, false);
          cornerRegions.Insert(0, endCorner1);
          cornerRegions.Add(endCorner2);
        }
        else
        {
          // A closed curve has no free ends; the joint between its last and first segment is built
          // twice, once at the front and once at the back, so the count matches the open case.
          var seg1 = midSegments.Last();
          var seg2 = midSegments.First();
          var endCorner1 = new CornerRegion(seg1, seg2, distance);
          var endCorner2 = new CornerRegion(seg1, seg2, distance);
          cornerRegions.Insert(0, endCorner1);
          cornerRegions.Add(endCorner2);
        }

        return cornerRegions;
      }

      /// <summary>
      /// Two regions are equal only when their four points match in the same order.
      /// </summary>
      public bool Equals(CornerRegion other)
      {
        if (ReferenceEquals(other, null))
          return false;

        for (int i = 0; i < 4; i++)
        {
          if (this.pts[i] != other.pts[i]) 
            return false;
        }

        return true;
      }

      public override bool Equals(object obj)
      {
        return obj is CornerRegion && Equals((CornerRegion)obj);
      }

      public override int GetHashCode()
      {
        // The hash comes from the centre of the bounds built from pts, which regions with equal
        // points share.
        return this.bounds.mid.GetHashCode();
      }

      public static bool operator ==(CornerRegion c1, CornerRegion c2)
      {
        // Two nulls compare equal; a null left side equals only a null right side, and a non-null
        // left side defers to Equals, which rejects null.
        return ReferenceEquals(c1, null) ? ReferenceEquals(c2, null) : c1.Equals(c2);
      }

      public static bool operator !=(CornerRegion c1, CornerRegion c2)
      {
        return !(c1 == c2);
      }


    }
    #endregion
    #region Fields
    /// <summary>
    /// Rebuilt from _midCurve and _halfThickness in SetProperties and Transform.
    /// </summary>
    private List<CornerRegion> _cornerRegions;
    private PolyCurve _baseCurve;
    /// <summary>
    /// The zero-distance offset, or the merged base curve itself when the wall is centred;
    /// Transform checks reference equality with _baseCurve so the shared curve is not moved twice.
    /// </summary>
    private PolyCurve _midCurve;
    /// <summary>
    /// ProduceWall2d passes the summed layer thickness here, and corner regions use this value as
    /// their distance.
    /// </summary>
    private double _halfThickness;
    private double _height;
    private int _index;
    private bool _isClosed;
    private Bounds _bounds;
    /// <summary>
    /// Collects the warnings and errors raised by SplitEndCurves.
    /// </summary>
    private Logger _logger = new Logger();
    private Tol _tol;

    /// <summary>
    /// At most one entry per layer after trimming in the constructor; entry i goes to BaseBreps[i].
    /// </summary>
    private List<string> _materials;
    private List<Color> _colors;
    #endregion
    #region Public Fields
    /// <summary>
    /// Index 0 holds the WallStart and index 1 the WallEnd.
    /// </summary>
    public IWallEnd[] WallEnds = new IWallEnd[2];
    /// <summary>
    /// Curve_R is the last offset and Curve_L the first; both are the same objects as in
    /// OffsetCurves, so transforming that list moves them too.
    /// </summary>
    public PolySegment Curve_R;
    public PolySegment Curve_L;
    public Mesh[] PreviewMeshes;
    /// <summary>
    /// Layer i lies between entries i and i + 1, so k layers need k + 1 curves.
    /// </summary>
    public List<PolySegment> OffsetCurves = new List<PolySegment>();
    /// <summary>
    /// One end curve per layer, filled by SplitEndCurves and used as the front of each layer's
    /// outline.
    /// </summary>
    public List<PolySegment> CurvesAtStart = new List<PolySegment>();
    public List<PolySegment> CurvesAtEnd = new List<PolySegment>();
    public List<MaterialBrep> BaseBreps = new List<MaterialBrep>();
    #endregion
    #region Constructor
    /// <summary>
    /// <para>For write and read serialized wall data.</para>
    /// </summary>
    private Wall2d() { }

    /// <summary>
    /// Base constructor
    /// </summary>
    /// <param name="baseCurve"></param>
    /// <param name="midCurve"></param>
    /// <param name="OffsetCurves"></param>
    /// <param name="halfThickness"></param>
    private Wall2d(PolyCurve baseCurve, PolyCurve midCurve, List<PolySegment> OffsetCurves, double halfThickness, double wallHeight, List<string> materialNames, List<Color> colors, int index, Tol tol)
    {
      _tol = tol;
      _height = wallHeight;
      _index = index;
      _baseCurve = baseCurve;
      _midCurve = midCurve;
      _halfThickness = halfThickness;
      this.OffsetCurves = OffsetCurves;
      // Layers number one less than offset curves, so surplus names and colours are dropped: three
      // thicknesses give four curves, three layers and at most three materials.
      this._materials = materialNames.Take(OffsetCurves.Count - 1).ToList();
      this._colors = colors.Take(OffsetCurves.Count - 1).ToList();
      // Runs last because it reads BaseCurve, OffsetCurves and _midCurve set above.
      SetProperties();
    }

    /// <summary>
    /// <para>Base setter for constructor.</para>
    /// </summary>
    private void SetProperties()
    {
      this._isClosed = BaseCurve.IsClosed;
      Curve_L = OffsetCurves.First();
      Curve_R = OffsetCurves.Last();

      // The wall ends receive this wall, so the curves must already be set; AssignIntervals comes
      // last because it needs Curve_L and Curve_R.
      WallEnds[0] = new WallStart(this, _tol);
      WallEnds[1] = new WallEnd(this, _tol);
      _cornerRegions = CornerRegion.ProduceCornerRegions(_midCurve, _halfThickness);

      AssignIntervals();
    }
    #endregion
    #region Public Properties
    public PolyCurve BaseCurve { get { return _baseCurve; } }
    public Logger Logger { get { return _logger; } }
    public Bounds Bounds { get { return _bounds; } }
    public int Index { get { return _index; } }
    public double Height { get { return _height; } }
    public BoundingBox ClippingBox { get { return GetBoundingBox(false); } }
    #endregion
    #region Public Methods

    /// <summary>
    /// Test if a point on the mid-curve
    /// </summary>
    /// <param name="point"></param>
    /// <param name="closestParam"></param>
    /// <returns></returns>
    public bool IsPointOnMid(Point3d point, double closestParam)
    {
      // True only when the point is within tolerance of the base curve at the given parameter and
      // not near either end in XY, so end points count as off the middle.
      if (BaseCurve.PointAt(closestParam).DistanceTo(point) > _tol.dim)
        return false;
      if (Utils_Point3d.ArePointsClose2d(BaseCurve.PointAtStart, point, _tol.dim))
        return false;
      if (Utils_Point3d.ArePointsClose2d(BaseCurve.PointAtEnd, point, _tol.dim))
        return false;

      return true;
    }

    /// <summary>
    /// Produce segmented curves, curves at ends and mesh breps
    /// </summary>
    public void ProduceBreps()
    { 
      // The start is split before the end; if either fails, nothing is built and BaseBreps is left
      // as it was.
      if (!SplitEndCurves(WallEnds[0], CurvesAtStart))
        return;
      if(!SplitEndCurves(WallEnds[1], CurvesAtEnd))
        return;

      // One planar brep per layer, between offset curves i and i + 1.
      for (int i = 0; i < OffsetCurves.Count - 1; i++)
      {
        var brep = ProduceBrep(i, _tol.dim);
        MaterialBrep materialBrep = new MaterialBrep();
        materialBrep.Brep = brep;
        this.BaseBreps.Add(materialBrep);
      }

      // Breps beyond the given materials or colours keep their defaults; the constructor's
      // trimming keeps i within BaseBreps.
      for(int i = 0; i < _materials.Count; i++)
      {
        this.BaseBreps[i].RhinoMaterialName = _materials[i];
      }

      for(int i = 0; i < _colors.Count; i++)
        this.BaseBreps[i].Color = _colors[i];

      this.BaseBreps.ForEach(x => x.AssignMaterials());
      // Fills the PreviewMeshes cache from the new breps unless meshes are already cached.
      GetPreviewMeshes();
    }

    /// <summary>
    /// Assign polycurves for the end
    /// </summary>
    /// <param name="wallEnd"></param>
    /// <param name="WallEndPolylines"></param>
    public bool SplitEndCurves(IWallEnd wallEnd, List<PolySegment> WallEndPolylines)
    {
      // An intersecting end is cut with the curve held in TempPolySegmentsAtEnd; any failure
      // clears DoesIntersect so the straight-line path below runs instead.
      if (wallEnd.DoesIntersect)
      {
        try
        {
          var tempEndcurve = new PolySegment(wallEnd.TempPolySegmentsAtEnd);
          // The reverse flag is consumed here so a later call does not reverse again.
          if (wallEnd.Reverse)
          {
            tempEndcurve.Reverse();
            wallEnd.Reverse = false;
          }

          var success = true;
          // Only the inner offsets (indices 1 to Count − 2) cut the end curve. Each connection
          // trims that offset and splits the end curve, keeping the piece before the cut as one
          // layer's end and continuing with the rest. Three layers give two inner curves, two cuts
          // and three pieces.
          for (int i = 1; i < OffsetCurves.Count - 1; i++)
          {
            if (!PolySegment.ConnectPolyCurve(OffsetCurves[i], tempEndcurve, wallEnd.IsStart, true, wallEnd.IsStart, _tol.dim,
              out var offsetCurveArgs, out var endCurveArgs))
            {
              // The pieces gathered so far and the temporary segments are discarded, so a straight
              // cap is made below.
              wallEnd.DoesIntersect = false;
              wallEnd.TempPolySegmentsAtEnd.Clear();
              WallEndPolylines.Clear();
              success = false;
              break;
            }

            OffsetCurves[i].PerformConnection(offsetCurveArgs, wallEnd.IsStart);
            tempEndcurve.Split(endCurveArgs, out var splitCurve, out tempEndcurve);
            WallEndPolylines.Add(splitCurve);
          }

          if (success)
          {
            // The part left after the last cut closes the outermost layer.
            WallEndPolylines.Add(tempEndcurve);
            wallEnd.TempPolySegmentsAtEnd.Clear();
          }
        }
        catch
        {
          wallEnd.DoesIntersect = false;
          Logger.AddLog(LogType.Warning, 1, "Warning: Failed to get wall piece end curves for an intersecting wall end! Trying again without intersection.");
        }
      }
      // Each layer gets one straight line joining the matching ends of its two bounding offsets,
      // using start points at the wall start and end points at the wall end.
      if (!wallEnd.DoesIntersect)
      {
        try
        {
          Func<PolySegment, Point3d> getPointFunc;
          if (wallEnd.IsStart)
            getPointFunc = x => x.PointAtStart;
          else
            getPointFunc = x => x.PointAtEnd;

          for (int i = 0; i < OffsetCurves.Count - 1; i++)
          {
            var pt1 = getPointFunc(OffsetCurves[i]);
            var pt2 = getPointFunc(OffsetCurves[i + 1]);
            var line = new LineSegment(pt1, pt2);
            var polyline = new PolySegment(new List<LineSegment> { line });
            WallEndPolylines.Add(polyline);
          }
        }
        catch
        {
          Logger.AddLog(LogType.Error, 1, "Error: Failed to get wall piece end curves for a wall end which DOESN'T intersect with any other wall!");
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Produce mesh breps with segments and end polylines
    /// </summary>
    private Brep ProduceBrep(int i, double tol)
    {
      if (_isClosed)
      {
        Curve c0;
        Curve c1;
        
        // For a closed wall the offsets are nested loops; the one with the larger bounding
        // diagonal becomes the outer boundary and the other is cut out as a hole, giving a ring.
        if(OffsetCurves[i].Bounds.diagonal > OffsetCurves[i + 1].Bounds.diagonal)
        {
          c0 = OffsetCurves[i].ProduceCurve();
          c1 = OffsetCurves[i + 1].ProduceCurve();
        }
        else
        {
          c0 = OffsetCurves[i + 1].ProduceCurve();
          c1 = OffsetCurves[i].ProduceCurve();
        }

        var brep = Utils_Brep.ProducePlanarBrep(c0, tol);
        Utils_Brep.AddHole(ref brep, c1, tol);
        return brep;
      }
      else
      {
        // An open wall's layer is one closed outline built from its two offsets and its two end
        // curves.
        var outerCrv = ProduceClosedCurve(i);
        return Utils_Brep.ProducePlanarBrep(outerCrv, tol);
      }
    }

    /// <summary>
    /// Produce closed curves for profile brep
    /// </summary>
    /// <param name="i"></param>
    /// <returns></returns>
    private Curve ProduceClosedCurve(int i)
    {
      var front = CurvesAtStart[i].ProduceCurve();
      var end = CurvesAtEnd[i].ProduceCurve();
      var cL = OffsetCurves[i].ProduceCurve();
      var cR = OffsetCurves[i + 1].ProduceCurve();

      // cL runs start to end, the end curve runs from cL's end to cR's end, reversed cR runs back
      // to its start, and the reversed front returns to cL's start, so the four pieces join head
      // to tail, as the straight caps from SplitEndCurves do.
      cR.Reverse();
      front.Reverse();
      var curveJoin = new PolyCurve();
      curveJoin.AppendSegment(cL);
      curveJoin.AppendSegment(end);
      curveJoin.AppendSegment(cR);
      curveJoin.AppendSegment(front);

      return curveJoin;
    }

    /// <summary>
    /// Assign bounds from the left and right curves
    /// </summary>
    public void AssignIntervals() 
    {
      // The outermost offsets enclose the inner layers, so their union bounds the whole wall.
      _bounds = Curve_R.Bounds;
      _bounds.Union(Curve_L.Bounds);
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Split material texts by comma and remove spaces
    /// </summary>
    /// <param name="Materials"></param>
    /// <returns></returns>
    public static List<string> ParseMaterials(List<string> Materials)
    {
      List<string> names = new List<string>();
      foreach (var text in Materials)
      {
        // Each text can hold several comma-separated names; every space is removed, inner ones
        // too, so "Red Brick, Glass" gives "RedBrick" and "Glass". Empty parts such as the middle
        // of "a,,b" are kept.
        var parts = text.Split(new char[] { ',' });
        names.AddRange(parts);
      }

      names = names.Select(x => x.Replace(" ", "")).ToList();
      return names;
    }

    /// <summary>
    /// Check if the wall pass the validation and return parameters for producing walls
    /// </summary>
    /// <param name="thicknessTexts"></param>
    /// <param name="centerLocation"></param>
    /// <param name="thicknesses"></param>
    /// <param name="offsetDistances"></param>
    /// <param name="logger"></param>
    /// <returns></returns>
    public static bool GetWallThicknesses(List<string> ThicknessTexts, double centerLocation, out double[] thicknesses, out double[] offsetDistances, Logger logger)
    {
      // Both outputs stay null if any part fails to parse.
      thicknesses = null;
      offsetDistances = null;

      List<string> texts = new List<string>();
      foreach (var text in ThicknessTexts)
      {
        var parts = text.Split(new char[] { ',' });
        texts.AddRange(parts);
      }

      var count = texts.Count;
      var nonZeroThicknesses = new List<double>();
      var thickness = 0.0;

      for (int i = 0; i < count; i++)
      {
        var text = texts[i];
        // Any unparsable part, including the empty part after a trailing comma, fails the whole
        // call.
        if (!double.TryParse(text, out var value))
        {
          logger.AddLog(LogType.Error, 0, "Thickness value: \"" + text + "\" is invalid.");
          return false;
        }
        else
        {
          // Zeros are skipped with a warning and create no layer; every other value, negative ones
          // too, is summed and kept.
          if (value == 0.0)
          {
            logger.AddLog(LogType.Warning, 0, "Thickness value 0 is neglected.");
          }
          else
          {
            thickness += value;
            nonZeroThicknesses.Add(value);
          }
        }
      }

      thicknesses = nonZeroThicknesses.ToArray();
      count = thicknesses.Length;
      offsetDistances = new double[count + 1];
      // offsetDistances holds count + 1 running sums. A centre of 0 starts at minus half the total
      // so the layers straddle the base curve; otherwise it starts at 0. For "100,200", centred
      // gives −150, −50, 150 and a negative centre gives 0, 100, 300.
      offsetDistances[0] = centerLocation == 0 ? -thickness / 2 : 0;

      for (int i = 0; i < count; i++)
      {
        offsetDistances[i + 1] = offsetDistances[i] + thicknesses[i];
      }

      if (centerLocation > 0)
      {
        // A positive centre reverses and negates the sums, putting the layers on the other side:
        // 0, 100, 300 becomes −300, −100, 0, so the zero offset comes last.
        Array.Reverse(offsetDistances);
        for (int i = 0; i < offsetDistances.Length; i++)
        {
          offsetDistances[i] = -offsetDistances[i];
        }
      }

      return true;
    }

    /// <summary>
    /// Produce wall data with wall baseCurve, params and logger
    /// </summary>
    /// <param name="curve"></param>
    /// <param name="index"></param>
    /// <param name="centerLocation"></param>
    /// <param name="thicknesses"></param>
    /// <param name="offsetDistances"></param>
    /// <param name="wallHeight"></param>
    /// <param name="divide_distance"></param>
    /// <param name="wall2d"></param>
    /// <param name="logger"></param>
    /// <param name="tol"></param>
    /// <returns></returns>
    public static bool ProduceWall2d(Curve curve, int index, double centerLocation, double[] thicknesses, double[] offsetDistances,
      double wallHeight, double divide_distance, List<string> materials, List<Color> colors, out Wall2d wall2d, Logger logger, Tol tol)
    {
      logger.AddLog(LogType.Success, 1, "Produce wall: " + index.ToString());
      wall2d = null;

      List<Line> baseLines = new List<Line>();
      var closed = curve.IsClosed;
      var baseCrv = new PolyCurve();
      var offsetCurves = new List<PolySegment>();

      //Polish a curve by merging the duplicate linear segments
      {
        // Where a linear segment is followed by another linear segment whose start tangent points
        // the same way (IsParallelTo returns 1), the first is stretched to the second's end and
        // the second is removed; opposite directions are not merged.
        var segments = curve.DuplicateSegments().ToList();
        var isSegmentLinear = segments.Select(x => x.IsLinear(tol.dim)).ToList();
        for (int i = 0; i < segments.Count - 1; i++)
        {
          if (!isSegmentLinear[i] || !isSegmentLinear[i + 1])
            continue;
          var t1 = segments[i].TangentAtStart;
          if (t1.IsParallelTo(segments[i + 1].TangentAtStart) != 1)
            continue;

          segments[i].SetEndPoint(segments[i + 1].PointAtEnd);
          segments.RemoveAt(i + 1);
          isSegmentLinear.RemoveAt(i + 1);
        }

        // On a closed curve the last segment can run straight into the first; when both are linear
        // and aligned, the first is stretched back to the last's start and the last is dropped.
        if (closed && isSegmentLinear.First() && isSegmentLinear.Last())
        {
          var t1 = segments.First().TangentAtStart;
          if(t1.IsParallelTo(segments.Last().TangentAtStart) == 1)
          {
            segments[0].SetStartPoint(segments.Last().PointAtStart);
            segments.Remove(segments.Last());
            isSegmentLinear.Remove(isSegmentLinear.Last());
          }
        }


        // Every vertex must stay within tolerance of the first point's Z, otherwise the wall
        // fails.
        var vertex = segments.First().PointAtStart;
        var startZ = vertex.Z;
        foreach (var crv in segments)
        {
          Line[] segLine;
          if (crv.IsLinear(tol.dim))
          {
            // A linear segment becomes one line; only its end is checked, since its start is the
            // previous end or the first vertex.
            var wallline = new Line(crv.PointAtStart, crv.PointAtEnd);
            segLine = new Line[] { wallline };
            vertex = crv.PointAtEnd;
            if (Math.Abs(vertex.Z - startZ) > tol.dim)
            {
              logger.AddLog(LogType.Error, 2, "Failed: The wall base curves is not parallel to XY plane.");
              return false;
            }
          }
          else
          {
            // Non-linear segments are approximated by chords about divide_distance long. The true
            // end point is appended when the division stops short of it; a segment shorter than
            // divide_distance, which DivideByLength leaves null, becomes one chord.
            crv.DivideByLength(divide_distance, true, out var polyPoint);
            polyPoint ??= new Point3d[] { crv.PointAtStart };
            if (polyPoint.Last() != crv.PointAtEnd)
              polyPoint = polyPoint.Append(crv.PointAtEnd).ToArray();

            // If division gives points at lengths 0, 1 and 2 along a segment 2.5 long, the end is
            // appended and three chords result, spanning 1, 1 and 0.5 of its length.
            var pcount = polyPoint.Length - 1;
            segLine = new Line[pcount];
            var pt1 = polyPoint[0];
            for (int i = 0; i < pcount; i++)
            {
              var pt2 = polyPoint[i + 1];
              segLine[i] = new Line(pt1, pt2);
              pt1 = pt2;

              if (Math.Abs(pt2.Z - startZ) > tol.dim)
              {
                logger.AddLog(LogType.Error, 2, "Failed: The wall base curve is not parallel to XY plane.");
                return false;
              }
            }
          }

          baseLines.AddRange(segLine);
        }

        // baseCrv keeps the merged segments, arcs included, while the offsets are built from the
        // chords.
        foreach (var crv in segments)
        {
          baseCrv.Append(crv);
        }

      }

      // One offset curve per distance, in the same order, so the layers follow the thickness
      // order.
      foreach (var dist in offsetDistances)
      {
        // A failed offset fails the wall, so no layer is dropped and none takes another's
        // material.
        if (!Utils_PolySegment.OffsetCurve(baseLines, closed, dist, out var result, logger, tol.dim))
        {
          logger.AddLog(LogType.Warning, 2, "Warning: An offset operation has failed.");
          return false;
        }
        else
        {
          offsetCurves.Add(result);
        }
      }

      // The total thickness, passed on as the constructor's halfThickness argument.
      var width = 0.0;
      for (int i = 0; i < thicknesses.Length; i++)
        width += thicknesses[i];

      // This picks the curve that matches the base position: the first offset, the last offset, or
      // the merged base curve. It is passed on as the mid curve that the corner regions are
      // built from.
      PolyCurve midCurve;
      if (centerLocation < 0)
        midCurve = offsetCurves.First().ProduceCurve();
      else if (centerLocation > 0)
        midCurve = offsetCurves.Last().ProduceCurve();
      else
        midCurve = baseCrv;

      // A positive centre mirrors the layers, so the last thickness is the first layer; the
      // materials and colours are mirrored with them, unset layers keeping the defaults.
      if (centerLocation > 0)
      {
        int n = thicknesses.Length;
        // With three layers and materials ["A", "B"], the positions take items 2, 1 and 0, giving
        // [GenericMaterial, "B", "A"].
        List<T> Mirrored<T>(List<T> items, T unset) => Enumerable.Range(1, n).Select(i => n - i < items.Count ? items[n - i] : unset).ToList();
        materials = Mirrored(materials, MaterialDefaults.GenericMaterial);
        colors = Mirrored(colors, Utils_Material.CurrentDocDefaultPreviewColor);
      }
      wall2d = new Wall2d(baseCrv, midCurve, offsetCurves, width, wallHeight, materials, colors, index, tol);
      logger.AddLog(LogType.Success, 2, "Wall " + index.ToString() + " is produced.");
      return true;
    }

    /// <summary>
    /// Get bounding box of the wall; based on left and right bounds
    /// </summary>
    /// <returns></returns>
    public BoundingBox GetBoundingBox()
    {
      // Built only from the two corners of Bounds, so it follows the outer offsets, not the breps.
      var bbox = BoundingBox.Empty;
      bbox.Union(Bounds.min);
      bbox.Union(Bounds.max);
      return bbox;
    }

    public BoundingBox GetBoundingBox(bool isAccurate)
    {
      // isAccurate is ignored; ClippingBox goes through this overload.
      return GetBoundingBox();
    }

    /// <summary>
    /// Get transformed bounding box of the wall; based on left and right bounds
    /// </summary>
    /// <param name="xform"></param>
    /// <returns></returns>
    public BoundingBox GetBoundingBox(Transform xform)
    {
      // Transforming a box yields the axis-aligned box around its transformed corners, so a
      // rotation can enlarge it.
      var bbox = this.GetBoundingBox();
      bbox.Transform(xform);
      return bbox;
    }

    /// <summary>
    /// Add wall to doc
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="attr"></param>
    /// <param name="obj_guid"></param>
    /// <returns></returns>
    public bool BakeGeometry(RhinoDoc doc, ObjectAttributes attr, out Guid obj_guid)
    {
      obj_guid = default;

      // Each non-null brep is baked; obj_guid ends as the last bake's id, and true is returned
      // whatever the bakes return.
      foreach (var brep in BaseBreps)
      {
        if (brep != null)
          brep.BakeGeometry(doc, attr, out obj_guid);
      }

      return true;
    }

    /// <summary>
    /// Clear wall preview meshes
    /// </summary>
    public void DestroyPreviewMeshes()
    {
      // Clearing the field makes the next GetPreviewMeshes call mesh the breps again.
      Utils_Mesh.DestroyMesh(PreviewMeshes);
      PreviewMeshes = null;
    }

    /// <summary>
    /// Get wall preview meshes
    /// </summary>
    /// <returns></returns>
    public Mesh[] GetPreviewMeshes()
    {
      MeshingParameters parameters = MeshingParameters.Default;
      // Meshes are made once and cached; Transform and DestroyPreviewMeshes clear the cache.
      if (PreviewMeshes != null)
        return PreviewMeshes;

      var meshes = new Mesh[BaseBreps.Count];
      for (int i = 0; i < BaseBreps.Count; i++)
      {
        meshes[i] = Utils_Mesh.MeshFromBrep(BaseBreps[i].Brep, parameters);
      }
      PreviewMeshes = meshes;

      return meshes;
    }

    public Wall2d Duplicate()
    {
      // The constructor rebuilds the ends, corner regions and bounds, but does not take end curves
      // or breps, so those copies are appended afterwards.
      var base0 = BaseCurve.DuplicateCurve() as PolyCurve;
      var mid0 = _midCurve.DuplicateCurve() as PolyCurve;
      var OffsetCurves0 = this.OffsetCurves.Select(x => x.Duplicate()).ToList();
      var CurvesAtStart0 = this.CurvesAtStart.Select(x => x.Duplicate()).ToList();
      var CurvesAtEnd0 = this.CurvesAtEnd.Select(x => x.Duplicate()).ToList();
      var BaseBreps0 = this.BaseBreps.Select(x => x.Duplicate()).ToList();

      var result = new Wall2d(base0, mid0, OffsetCurves0, _halfThickness, _height, _materials, _colors, this.Index, _tol);
      result.CurvesAtStart.AddRange(CurvesAtStart0);
      result.CurvesAtEnd.AddRange(CurvesAtEnd0);
      result.BaseBreps.AddRange(BaseBreps0);
      // Fresh lists, so the copy does not share its material and colour lists with this wall.
      result._colors = new List<Color>(_colors);
      result._materials = new List<string>(_materials);

      return result;
    }
    #endregion

    #region Transform Methods
    public void Transform(Transform xform)
    {
      // Curve_L and Curve_R belong to OffsetCurves, so they move with the list.
      this.BaseCurve.Transform(xform);
      this.OffsetCurves.ForEach(x => x.Transform(xform));
      this.CurvesAtStart.ForEach(x => x.Transform(xform));
      this.CurvesAtEnd.ForEach(x => x.Transform(xform));
      this.BaseBreps.ForEach(x => x.Transform(xform));
      // The mid curve is the base curve itself when the wall is centred, so it is moved only when
      // it is a curve of its own.
      if (!ReferenceEquals(_midCurve, _baseCurve))
        _midCurve.Transform(xform);

      // The wall ends, corner regions and bounds depend on the curves, so they are rebuilt after
      // the geometry has moved, and the preview meshes are rebuilt from the moved breps.
      WallEnds[0] = new WallStart(this, _tol);
      WallEnds[1] = new WallEnd(this, _tol);
      _cornerRegions = CornerRegion.ProduceCornerRegions(_midCurve, _halfThickness);
      AssignIntervals();
      PreviewMeshes = null;
    }
    #endregion

    #region Serialization Methods

    public bool Write(GH_IWriter writer)
    {
      Geometry_Write(BaseCurve, writer, "BaseCurve");
      GHList_Write(OffsetCurves, writer, "OffsetCurves");
      GHList_Write(CurvesAtStart, writer, "CurvesAtStart");
      GHList_Write(CurvesAtEnd, writer, "CurvesAtEnd");
      GHList_Write(BaseBreps, writer, "BaseBreps");

      // The ends, corner regions and bounds are not stored; they are rebuilt when the wall is read
      // back.
      writer.SetInt32("Index", Index);
      writer.SetBoolean("IsClosed", _isClosed);
      Geometry_Write(_midCurve, writer, "MidCurve");
      writer.SetDouble("HalfThickness", _halfThickness);
      writer.SetDouble("Height", _height);
      // Materials and colours are stored as a count plus one entry per index, keyed "Material0",
      // "Color0" and so on, which Read reads back by the same keys.
      writer.SetInt32("MaterialCount", _materials.Count);
      writer.SetInt32("ColorCount", _colors.Count);
      for (int i = 0; i < _materials.Count; i++)
        writer.SetString("Material" + i, _materials[i]);
      for (int i = 0; i < _colors.Count; i++)
        writer.SetDrawingColor("Color" + i, _colors[i]);

      return true;
    }

    public bool Read(GH_IReader reader)
    {
      // Only stored fields are restored here; the static Read calls SetProperties afterwards to
      // rebuild the ends, corner regions and bounds.
      Geometry_Read(out _baseCurve, reader, "BaseCurve");
      PolySegmentList_Read(out OffsetCurves, reader, "OffsetCurves");
      PolySegmentList_Read(out CurvesAtStart, reader, "CurvesAtStart");
      PolySegmentList_Read(out CurvesAtEnd, reader, "CurvesAtEnd");

      var breps = reader.FindChunk("BaseBreps");
      // Breps come from a "BaseBreps" chunk holding a Count and one indexed sub-chunk per brep.
      var count = breps.GetInt32("Count");
      for (int i = 0; i < count; i++)
      {
        var chunk = breps.FindChunk("BaseBreps", i);
        var materialBrep = new MaterialBrep();
        materialBrep.Read(chunk);
        BaseBreps.Add(materialBrep);
      }

      _index = reader.GetInt32("Index");
      _isClosed = reader.GetBoolean("IsClosed");
      Geometry_Read(out _midCurve, reader, "MidCurve");
      _halfThickness = reader.GetDouble("HalfThickness");
      _height = reader.GetDouble("Height");
      _materials = Enumerable.Range(0, reader.GetInt32("MaterialCount")).Select(i => reader.GetString("Material" + i)).ToList();
      _colors = Enumerable.Range(0, reader.GetInt32("ColorCount")).Select(i => reader.GetDrawingColor("Color" + i)).ToList();
      // The tolerance is not stored; it is taken from the active Rhino document at read time.
      _tol = new Tol(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, RhinoDoc.ActiveDoc.ModelAngleToleranceDegrees);
      return true;
    }

    /// <summary>
    /// Wall2d reader
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="wall"></param>
    public static void Read(GH_IReader reader, out Wall2d wall)
    {
      // The parameterless constructor keeps the field-initialized lists, so Read can add to
      // BaseBreps and replace the others.
      wall = new Wall2d();
      wall.Read(reader);
      // Must follow Read because it uses the curves Read restored.
      wall.SetProperties();
    }

    public void DrawViewportMeshes(GH_PreviewMeshArgs args)
    {
      // Meshes draw only in pipelines that support shading; the wires below draw in every
      // pipeline.
      if (!args.Pipeline.SupportsShading)
        return;

      foreach (var brep in BaseBreps)
        brep.DrawViewportMeshes(args);
    }

    public void DrawViewportWires(GH_PreviewWireArgs args)
    {
      foreach (var brep in BaseBreps) 
        brep.DrawViewportWires(args);
    }
    #endregion
  }
}
