/*
 * Builds wall Breps from old-style wall data in stages. It first clears and recomputes split
 * parameters on each wall data from pairwise crossings of their XY base curves, then expands every
 * wall data into Wall_old pieces. Next it finds where wall base curves cross and groups the walls
 * meeting at the same point into shared Wall_old.Intersection objects. After filtering, any
 * intersection that falls outside the section domain sends its Breps to the second output with a
 * warning, and no walls are produced. Otherwise each intersection is solved and each wall builds
 * its Breps, which are gathered as MaterialBreps. The stages pass state through the WallData_old
 * and Wall_old objects, so their order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using MiveMex.Architecture;
using MiveMex.Parameters;
using MiveMex.Geometry;
using MiveMex.Properties;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace MiveMex.Components
{
    public class Comp_Wall_Model_OBSOLETE : GH_Component
    {
        public Comp_Wall_Model_OBSOLETE() : base(
            "Model Walls (OLD)",
            "|Wall|",
            "Walls from WallData. This is the old version of the Wall modelling component. This algorithm was much more flexible than the new one, but it is also much slower and is much more prone to errors. This algorithm (although not perfect many times:) can solve non-planar curves and curves that are not parallel to XY-plane. This also allows using non regular wall sections as well.\nThis algorithm is still usable. But as (hopefully) I will solve more problems with the new wall algorithm, I will probably remove this component altogether (maybe not very soon).",
            "MiveMex",
            "      Architectural Elements")
        { }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.obscure; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_WallData(), "Wall Data", "WD", "Data related with walls with different sections", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialBrep(), "Material Wall Breps", "MB", "Material Wall Breps", GH_ParamAccess.list);
            // Tree output with one branch per problem intersection, where branch i holds the Breps
            // of the i-th problem intersection.
            pManager.AddBrepParameter("Problem Intersections", "P!", "The intersections with more than 2 walls (which the wall section curves are too far from the wall section's base plane origin) causes the intersection to be very complicated.", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<WallData_old> wallDataList = new List<WallData_old>();

            DA.GetDataList(0, wallDataList);

            // SplitParams belong to the input objects, so they are cleared first; that way the
            // split parameters come only from the crossings found in this solve.
            foreach (WallData_old wallData in wallDataList)
            {
                wallData.SplitParams.Clear();
            }


            List<Wall_old> wallList = new List<Wall_old>();
            List<WallData_old> clearedCurves = new List<WallData_old>();

            // Read once from the active Rhino document and handed to every later step, including
            // the per-wall tolerances computed further down.
            double absoluteTol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            double scaleFactor = DocSettings.UnitScaleFactorFromUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem);
            // Each unordered pair is processed once. A wall data joins clearedCurves after its
            // inner loop, and later outer passes then skip it as b. Pairs with the same BaseCurve,
            // including a wall data paired with itself, are skipped.
            foreach (WallData_old aWallBase in wallDataList)
            {
                foreach (WallData_old bWallBase in wallDataList)
                {
                    if (aWallBase.BaseCurve != bWallBase.BaseCurve && !clearedCurves.Contains(bWallBase))
                    {
                        Utils_Intersection.IntersectionEventsToLists_ExcludingEndParams(aWallBase.BaseCurveXY, bWallBase.BaseCurveXY, out List<double> pA, out List<double> pB, absoluteTol);

                        // Parameters are appended to both walls at once and exact duplicates are
                        // dropped, so a split value already stored on a wall is not added again.
                        aWallBase.SplitParams.AddRange(pA.Where(x => !aWallBase.SplitParams.Contains(x)));
                        bWallBase.SplitParams.AddRange(pB.Where(x => !bWallBase.SplitParams.Contains(x)));
                    }
                }
                clearedCurves.Add(aWallBase);
            }

            // Runs only after every pair has been checked, so each wall data is divided using its
            // complete set of split parameters.
            foreach (var wallData in wallDataList)
            {
                wallList.AddRange(wallData.WallsFromWallData(scaleFactor, absoluteTol));
            }


            List<Wall_old.Intersection> intersections = new List<Wall_old.Intersection>();
            List<Point3d> points = new List<Point3d>();
            List<Wall_old> clearedWalls = new List<Wall_old>();

            // The same clearing pattern as above, with clearedWalls, keeps each pair of Wall_old
            // pieces from being intersected twice.
            foreach (Wall_old wallA in wallList)
            {
                

                foreach (Wall_old wallB in wallList)
                {
                    if (wallA.BaseCurve != wallB.BaseCurve && !clearedWalls.Contains(wallB))
                    {
                        var events = Intersection.CurveCurve(wallA.BaseCurveXY, wallB.BaseCurveXY, absoluteTol, absoluteTol);
                        
                        foreach (IntersectionEvent ev in events)
                        {
                            // Crossings in plan only count when the two walls' Z domains overlap
                            // for this event.
                            if (Wall_old.IfZDomainsIntersect(wallA, wallB, ev))
                            {
                                // The tolerance is 1% of the base curve's parameter domain length,
                                // times the unit scale factor. For example, a domain length of 10
                                // with a factor of 1 gives 0.1.
                                double epXTolA = wallA.BaseCurve.Domain.Length * scaleFactor / 100;
                                double epXTolB = wallB.BaseCurve.Domain.Length * scaleFactor / 100;

                                // An event within that distance of the domain start is labelled
                                // Start, and every other event is labelled End, including a
                                // crossing in the middle of the wall.
                                Wall_old.IntersectionType typeA = Math.Abs(ev.ParameterA - wallA.BaseCurve.Domain[0]) < epXTolA ?
                                    Wall_old.IntersectionType.Start : Wall_old.IntersectionType.End;
                                Wall_old.IntersectionType typeB = Math.Abs(ev.ParameterB - wallB.BaseCurve.Domain[0]) < epXTolB ?
                                    Wall_old.IntersectionType.Start : Wall_old.IntersectionType.End;



                                // points mirrors intersections entry by entry, so points[k] is the
                                // location of intersections[k] and the index found below addresses
                                // both lists.
                                if (intersections.Count() == 0)
                                {
                                    Wall_old.Intersection intersectionNew = new Wall_old.Intersection(ev.PointA, wallA, wallB, typeA, typeB, scaleFactor, absoluteTol);
                                    intersections.Add(intersectionNew);
                                    points.Add(ev.PointA);
                                }
                                else
                                {
                                    int index = -1;
                                    // Points match only within one hundredth of the absolute
                                    // tolerance; for example, a tolerance of 0.001 gives 0.00001.
                                    // If several stored points match, the last one found sets
                                    // index.
                                    double epTolPtIx = absoluteTol / 100;
                                    foreach (var pt in points)
                                    {
                                        if (ev.PointA.DistanceTo(pt) < epTolPtIx) index = points.IndexOf(pt);
                                    }

                                    if (index != -1)
                                    {
                                        // A wall already in the group is not added again. A newly
                                        // added wall also records its end type in its own
                                        // EndIntersects.
                                        if (!intersections[index].Walls.Contains(wallA))
                                        {
                                            intersections[index].Walls.Add(wallA);
                                            intersections[index].IntersectionTypes.Add(typeA);
                                            wallA.EndIntersects.Add(typeA);
                                        } 
                                        if (!intersections[index].Walls.Contains(wallB))
                                        {
                                            intersections[index].Walls.Add(wallB);
                                            intersections[index].IntersectionTypes.Add(typeB);
                                            wallB.EndIntersects.Add(typeB);
                                        }
                                    }
                                    else
                                    {
                                        Wall_old.Intersection intersectionNew = new Wall_old.Intersection(ev.PointA, wallA, wallB, typeA, typeB, scaleFactor, absoluteTol);
                                        intersections.Add(intersectionNew);
                                        points.Add(ev.PointA);
                                    }
                                }
                            }
                        }
                    }
                }
                // Marks wallA as done, so later outer passes skip it as wallB.
                clearedWalls.Add(wallA);
            }

            // The list is passed by ref, so the call can replace it, and every later step works on
            // the result it leaves.
            Wall_old.Intersection.RemoveParallelIntersectionsBetweenTwoWalls(ref intersections, absoluteTol);
            List<Wall_old.Intersection> problemIntersections = Wall_old.Intersection.AnyOutOfSectionDomainIntersections(intersections);

            // This early return leaves output 0 unset, so walls appear only when no problem
            // intersection exists.
            if (problemIntersections.Any())
            {
                DataTree<Brep> problemIntersectionBreps = new DataTree<Brep>();
                foreach (var ix in problemIntersections)
                {
                    GH_Path p = new GH_Path(problemIntersections.IndexOf(ix));
                    var brepList = ix.GetProblemIntersectionBreps();
                    problemIntersectionBreps.AddRange(brepList, p);
                }

                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Some intersections are too difficult to solve, due to the location of wall section profile curves relative to the wall section base plane.");

                DA.SetDataTree(1, problemIntersectionBreps);
                return;
            }


            // All intersections are solved before any wall Brep is built, and all Breps are built
            // before any are collected into the output.
            foreach (Wall_old.Intersection ix in intersections)
            {
                ix.SolveIntersections();
            }

            foreach (Wall_old wall in wallList)
            {
                wall.GetWallBrep();
            }

            List<MaterialBrep> outputWalls = new List<MaterialBrep>();

            foreach (var wall in wallList)
            {
                outputWalls.AddRange(wall.WallMBreps);
            }


            DA.SetDataList(0, outputWalls);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources._wall_grad;
            }
        }


        public override Guid ComponentGuid => new Guid("8df0bc25-61fa-436f-b036-04a4cd3786c3");
    }
}
