/*
 * Turns Rhino breps into plan and section drawing geometry for Grasshopper. For plans, it slices
 * breps with a plane and joins the cut curves, or turns closed curves and brep edges into planar
 * regions. For sections, GetCuttingBrep makes a planar cap from the section plane and a doubled
 * copy of an aligned box. GetBrepsAtSectionSide splits breps with that cap and keeps the pieces on
 * the positive side of the plane, together with cut faces. GetFaceBreps and
 * GetProjectedSectionCurves then filter those faces and flatten them onto a world-XY drawing
 * plane, and GetDirectionBreps adds small triangular markers at the cap's corners. Several methods
 * change the breps passed in, through MergeCoplanarFaces or Transform.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;
using MiveMex.Geometry;


namespace MiveMex.Architecture
{
    public class Drawing
    {
        public class Plan
        {
            #region GrasshopperPlanFunctions
            /// <summary>
            /// Cuts every brep with one plane and returns the joined section curves of all breps in
            /// a single flat list, without recording which brep each curve came from.
            /// </summary>
            public static List<Curve> CutBrepsPlane_JoinedCurves(List<Brep> Breps, Plane CuttingPlane, double tol)
            {
                List<Curve> planCurves = new List<Curve>();

                foreach (var brep in Breps)
                {
                    Curve[] intersectionCurves;
                    Point3d[] intersectionPoints;

                    Intersection.BrepPlane(brep, CuttingPlane, tol, out intersectionCurves, out intersectionPoints);
                    // A brep that the plane misses, or a failed intersection, adds nothing.
                    if (intersectionCurves != null)
                    {
                        planCurves.AddRange(Curve.JoinCurves(intersectionCurves, tol));
                    }
                }

                return planCurves;
            }

            public static List<Brep> JoinedPlanarBreps(List<Curve> ClosedCrvs, double tol)
            {
                // Overlapping closed curves are unioned first, so touching or overlapping outlines
                // become one region; if no planar brep can be built, the result is an empty list
                // rather than null.
                List<Brep> planarBreps = new List<Brep>(Brep.CreatePlanarBreps(Curve.CreateBooleanUnion(ClosedCrvs, tol), tol) ?? new Brep[0]);

                for (int i = 0; i < planarBreps.Count; i++)
                {
                    Brep brep = planarBreps[i];
                    // Works on each brep in place, using a tolerance ten times tighter than the
                    // one used to build it; for example, tol 0.01 merges at 0.001.
                    brep.MergeCoplanarFaces(tol / 10);

                    planarBreps[i] = brep;
                }

                return planarBreps;
            }


            #endregion
            /// <summary>
            /// For each wall brep, joins all of its edges into curves and makes planar regions from
            /// them. The joined curves are returned through ClosedCurves, even those from which no
            /// planar brep could be made.
            /// </summary>
            public static List<Brep> AreaBreps(List<Brep> WallBreps, out List<Curve> ClosedCurves, double tol)
            {
                ClosedCurves = new List<Curve>();
                List<Brep> AreaBreps = new List<Brep>();
                foreach (var wallBrep in WallBreps)
                {
                    Curve[] planCurves = Curve.JoinCurves(wallBrep.Edges.ToArray());
                    foreach (var planCrv in planCurves)
                    {
                        // Curves that CreatePlanarBreps cannot use, for example open ones, give
                        // null here and are skipped.
                        AreaBreps.AddRange(Brep.CreatePlanarBreps(planCrv, tol) ?? new Brep[0]);
                    }
                    ClosedCurves.AddRange(planCurves);
                }
                return AreaBreps;
            }
        }
        
        public class Section
        {
            /// <summary>
            /// Returns pieces on the positive side of sectionPlane, meaning the side its Z axis
            /// points to. Solid pieces are returned as they are. Open pieces are returned together
            /// with planar faces built from where the cutting brep meets the whole source brep.
            /// Those faces are also collected in BrepsOnPlane.
            /// </summary>
            public static List<Brep> GetBrepsAtSectionSide(Brep cuttingBrep, List<Brep> Breps, Plane sectionPlane, out List<Brep> BrepsOnPlane, double tol)
            {
                BrepsOnPlane = new List<Brep>();

                List<Brep> brepsAtSectionSide = new List<Brep>();
                foreach (Brep arrayBrep in Breps)
                {
                    Brep[] splitBreps = arrayBrep.Split(cuttingBrep, tol);
                    // A brep that the cutting brep does not cross gives no pieces, so it is tested
                    // whole.
                    if(splitBreps.Any() == false)
                    {
                        splitBreps = new Brep[] { arrayBrep };
                    }

                    foreach (var brep in splitBreps)
                    {
                        Box bBox;
                        // The box is aligned to the section plane, so its center gives the piece's
                        // position along the plane normal; DistanceTo is signed, so pieces behind
                        // the plane or centered on it are dropped.
                        brep.GetBoundingBox(sectionPlane, out bBox);

                        double distanceToPlane = sectionPlane.DistanceTo(bBox.Center);

                        if (distanceToPlane > 0 & brep.IsSolid)
                        {
                            brepsAtSectionSide.Add(brep);
                        }
                        else if (distanceToPlane > 0)
                        {
                            Curve[] planCurves;
                            Point3d[] points;
                            // Intersects with the unsplit source brep, not the piece, so the cap
                            // covers the whole cut of that brep.
                            Intersection.BrepBrep(cuttingBrep, arrayBrep, tol, out planCurves, out points);

                            Brep[] planBreps = Brep.CreatePlanarBreps(Curve.JoinCurves(planCurves), tol) ?? new Brep[0];

                            BrepsOnPlane.AddRange(planBreps);
                            brepsAtSectionSide.AddRange(planBreps);

                            brepsAtSectionSide.Add(brep);
                        }
                    }
                }

                return brepsAtSectionSide;
            }

            /// <summary>
            /// Builds the planar cutting face by slicing the doubled aligned box with the section
            /// plane, using only the first joined curve and the first planar brep.
            /// </summary>
            public static Brep GetCuttingBrep(List<Brep> Breps, Plane sectionPlane, Box alignedBox, double tol)
            {
                Brep AlignedBoxBrep = GetAlignedBoxBrep_OfBreps2Cut(Breps, sectionPlane, alignedBox);

                Curve[] cuttingAlignedBoxCurves;
                Point3d[] cuttingAlignedBoxPoints;

                Intersection.BrepPlane(AlignedBoxBrep, sectionPlane, tol, out cuttingAlignedBoxCurves, out cuttingAlignedBoxPoints);

                Brep cuttingBrep;
                // If the plane misses the enlarged box, the cut is instead made through the box
                // center with the same orientation.
                if (!cuttingAlignedBoxCurves.Any())
                {
                    Point3d sectionPlaneOrg = sectionPlane.Origin;
                    sectionPlane.Origin = alignedBox.Center;

                    Intersection.BrepPlane(AlignedBoxBrep, sectionPlane, tol, out cuttingAlignedBoxCurves, out cuttingAlignedBoxPoints);
                    cuttingBrep = Brep.CreatePlanarBreps(Curve.JoinCurves(cuttingAlignedBoxCurves, tol)[0], tol)[0];
                    // Moves the cap built through the box center by the vector from the box center
                    // to the plane's original origin.
                    cuttingBrep.Translate(sectionPlaneOrg - alignedBox.Center);

                    // sectionPlane is a struct passed by value, so these origin changes never
                    // reach the caller; the origin is still put back before returning.
                    sectionPlane.Origin = sectionPlaneOrg;
                }
                else
                {
                    cuttingBrep = Brep.CreatePlanarBreps(Curve.JoinCurves(cuttingAlignedBoxCurves, tol)[0], tol)[0];
                }

                return cuttingBrep;
            }

            /// <summary>
            /// Moves the plane's origin to the foot of the perpendicular from the box center; for a
            /// world-XY plane and a center at (5,3,2), the new origin is (5,3,0). The axes stay the
            /// same.
            /// </summary>
            public static void AlignPlaneOriginWithAlignedBoxCenter(ref Plane sectionPlane, Box alignedBox)
            {
                double parameter0, parameter1;
                sectionPlane.ClosestParameter(alignedBox.Center, out parameter0, out parameter1);

                Point3d planePt = sectionPlane.PointAt(parameter0, parameter1);
                sectionPlane.Origin = planePt;
            }

            /// <summary>
            /// Returns the box whose length, width, and height multiplied by 2 on 6 sides.
            /// </summary>
            private static Brep GetAlignedBoxBrep_OfBreps2Cut(List<Brep> Breps, Plane plane, Box alignedBox)
            {
                // Scaling by 2 about the center keeps the center in place; a 10×4×3 box becomes
                // 20×8×6. Box is a struct, so the caller's box is unchanged.
                Transform scale = Transform.Scale(alignedBox.Center, 2);
                alignedBox.Transform(scale);
                return alignedBox.ToBrep();
            }

            /// <summary>
            /// Turns each face of each brep into its own single-face brep. Non-planar faces are
            /// always kept, but planar faces seen edge-on from the section direction are dropped.
            /// The input breps are changed in place by MergeCoplanarFaces.
            /// </summary>
            public static List<Brep> GetFaceBreps(List<Brep> SectionSideBreps, Plane sectionPlane, double tol)
            {
                List<Brep> FaceBreps = new List<Brep>();
                for (int i = 0; i < SectionSideBreps.Count; i++)
                {
                    Brep brep = SectionSideBreps[i];
                    brep.MergeCoplanarFaces(tol);

                    foreach (var face in brep.Faces)
                    {
                        int faceIndex = face.SurfaceIndex;
                        // Copies the face's trims onto its own underlying surface, found by
                        // SurfaceIndex, so the new brep holds just this trimmed face.
                        Brep planarFaceBrep = Brep.CopyTrimCurves(face, brep.Surfaces[faceIndex], tol);
                        if (!face.IsPlanar(tol))
                        {
                            FaceBreps.Add(planarFaceBrep);
                        }
                        else
                        {
                            Vector3d faceNormalVec = face.NormalAt(face.Domain(0)[0], face.Domain(1)[0]);
                            // Multiply of two vectors is their dot product; exactly zero means the
                            // face normal lies in the section plane, so the face would project to
                            // a line. The normal is sampled at the lower corner of the face
                            // domain.
                            bool isParallel = Vector3d.Multiply(sectionPlane.ZAxis, faceNormalVec) == 0;
                            if (!isParallel)
                            {
                                FaceBreps.Add(planarFaceBrep);
                            }
                        }
                    }
                }

                return FaceBreps;
            }

            /// <summary>
            /// Flattens faces onto the section plane, then maps that plane onto a world-XY plane at
            /// dwgLocPt, and returns every edge. The input breps are transformed in place.
            /// </summary>
            public static List<Curve> GetProjectedSectionCurves(List<Brep> FaceBreps, Plane sectionPlane, Point3d dwgLocPt)
            {
                List<Curve> sectionCurves = new List<Curve>();

                Plane dwgPlane = new Plane(dwgLocPt, Vector3d.ZAxis);
                Transform proj = Transform.PlanarProjection(sectionPlane);
                Transform align = Transform.PlaneToPlane(sectionPlane, dwgPlane);

                foreach (var sectionBrep in FaceBreps)
                {
                    // Projection must come first: PlaneToPlane only moves geometry that already
                    // lies in the section plane onto the drawing plane.
                    sectionBrep.Transform(proj);
                    sectionBrep.Transform(align);

                    foreach (var srfCrv in sectionBrep.Edges)
                    {
                        sectionCurves.Add(srfCrv);
                    }
                }

                return sectionCurves;
            }

            /// <summary>
            /// Uses the first joined boundary curve of the cutting brep, and marker size comes from
            /// its shortest edge.
            /// </summary>
            public static List<Brep> GetDirectionBreps(Brep cuttingBrep, Plane sectionPlane, double tol)
            {
                Curve boundaryCrv = Curve.JoinCurves(cuttingBrep.Edges, tol)[0];
                List<Point3d> corners = Utils_Curve.GetCorners(boundaryCrv);

                double dirNLen = GetDirectionBrepDistances(cuttingBrep);

                return GetCornerDirectionBreps(corners, dirNLen, sectionPlane);
            }

            public static double GetDirectionBrepDistances(Brep cuttingBrep)
            {
                Curve shrtCrv = GetShortestEdgeCurveOfBrep(cuttingBrep);
                double shrtLen = shrtCrv.GetLength();
                // Example: a shortest edge of 20 gives markers 2 units long.
                double dirNormVecLen = shrtLen / 10;

                return dirNormVecLen;
            }

            public static Curve GetShortestEdgeCurveOfBrep(Brep cuttingBrep)
            {
                List<Curve> BrepEdgeCurves = new List<Curve>();
                cuttingBrep.Edges.ToList().ForEach(x => BrepEdgeCurves.Add(x));
                BrepEdgeCurves.Sort((x, y) => x.GetLength().CompareTo(y.GetLength()));

                // Edges are sorted by length in ascending order, so index 0 is the shortest; a
                // brep with no edges throws here.
                return BrepEdgeCurves[0];
            }

            /// <summary>
            /// Makes two triangles per corner, so the output has twice as many breps as there are
            /// corners, each lying in the plane formed by the section normal and one in-plane axis.
            /// </summary>
            public static List<Brep> GetCornerDirectionBreps(List<Point3d> Corners, double cornerDist, Plane sectionPlane)
            {
                List<Brep> dirBreps = new List<Brep>();
                foreach (var pt in Corners)
                {
                    Vector3d moveDir_x = sectionPlane.XAxis * cornerDist;
                    Vector3d moveDir_y = sectionPlane.YAxis * cornerDist;
                    Vector3d moveDir_z = sectionPlane.ZAxis * cornerDist;

                    double parameter_x, parameter_y;
                    sectionPlane.ClosestParameter(pt, out parameter_x, out parameter_y);
                    // The X and Y offsets point away from the plane origin. A corner at plane
                    // parameters (-5, 3) with cornerDist 2 gets -2 along X and +2 along Y. The Z
                    // offset always follows the plane normal.
                    if(parameter_x < 0)
                    {
                        moveDir_x = -moveDir_x;
                    }
                    if (parameter_y < 0)
                    {
                        moveDir_y = -moveDir_y;
                    }

                    Point3d sectionPt_x = pt + moveDir_x;
                    Point3d sectionPt_y = pt + moveDir_y;
                    Point3d sectionPt_z = pt + moveDir_z;

                    // The triangle's vertices are the corner, the corner moved along the normal
                    // and the corner moved outward along one axis, with a tolerance of 0.1.
                    Brep dirBrep_x = Brep.CreateFromCornerPoints(pt, sectionPt_z, sectionPt_x, 0.1);
                    Brep dirBrep_y = Brep.CreateFromCornerPoints(pt, sectionPt_z, sectionPt_y, 0.1);
                    dirBreps.Add(dirBrep_x);
                    dirBreps.Add(dirBrep_y);
                }

                return dirBreps;
            }

            public static void CutAlignBrepsWithInters()
            {
            }
            public static void CutFacesWithDistParallels()
            {
            }
            public static void ProjectAndDifference()
            {
            }
        }
    }
}
