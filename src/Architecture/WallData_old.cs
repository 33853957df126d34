/*
 * Holds a wall's base curve, a copy projected flat onto the world XY plane, a material section and
 * the curve parameters to split at, and turns them into Wall_old pieces. WallsFromWallData builds
 * one Wall_old from the whole base curve when SplitParams is empty. Otherwise it splits the
 * unprojected base curve and builds one wall per segment, all sharing the same section.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;

namespace MiveMex.Architecture
{
  public class WallData_old
  {
    public Curve BaseCurve;
    public Curve BaseCurveXY;
    public MaterialSection Section;
    public List<double> SplitParams = new List<double>();
    public List<Curve> SplitSegments = new List<Curve>();

    public WallData_old(Curve baseCurve, MaterialSection section)
    {
      BaseCurve = baseCurve;
      Section = section;

      // The curve is copied before projecting, so the caller's base curve keeps its height.
      Curve projectedCurve = baseCurve.DuplicateCurve();
      Transform xfm = Transform.PlanarProjection(Plane.WorldXY);
      projectedCurve.Transform(xfm);

      BaseCurveXY = projectedCurve;
    }

    public List<Wall_old> WallsFromWallData(double scaleFactor, double tol)
    {
      List<Wall_old> output = new List<Wall_old>();

      bool splitIt = SplitParams.Count() > 0;
      if (!splitIt)
      {
        Wall_old wall = new Wall_old(BaseCurve, Section, scaleFactor, tol);
        output.Add(wall);
      }
      else
      {
        // SplitParams are parameters in BaseCurve's domain, not lengths.
        Curve[] splitCrvs = BaseCurve.Split(SplitParams);
        foreach (Curve crv in splitCrvs)
        {
          Wall_old wall = new Wall_old(crv, Section, scaleFactor, tol);
          output.Add(wall);
        }
      }

      return output;
    }

    public WallData_old Duplicate()
    {
      // The copy gets duplicated curve and section, but starts with empty SplitParams and
      // SplitSegments.
      return new WallData_old(this.BaseCurve.DuplicateCurve(), this.Section.Duplicate());
    }

  }
}
