/*
 * Pairs each point in an ordered list with the point after it and gives each pair an annotation
 * distance, so dimension lines can be drawn between neighbouring points. SolveInstance copies the
 * input into a first and a second sequence. It shifts the second one by one place, so index i
 * pairs point i with point i+1. When Loop is false it drops the open end; when Loop is true it
 * wraps the last point back to the first. Distances cycle through the given list, so a short list
 * repeats along the pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Rhino.Geometry;
using Grasshopper.Kernel;

namespace MiveMex.Components
{
    public class Comp_DistsBetweenPts : GH_Component
    {
        public Comp_DistsBetweenPts() : base("Points For Dimensions", "PointsDim", "Add alternating annotation lines between adjacent points.", "MiveMex", "  Drawing Tools")
        { }

        public override Grasshopper.Kernel.GH_Exposure Exposure => GH_Exposure.secondary | GH_Exposure.obscure;
        public override Guid ComponentGuid => new Guid("103d5da5-16dd-4e01-9cce-10df2638c82e");
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points for draw distance annotations.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Distances", "D", "Distances for alternating annotation lines.", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Loop", "L", "If the first point should be added to the list again.", GH_ParamAccess.item);

            // Loop is optional; when it is unconnected, loop keeps its false default and the chain
            // stays open.
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("First Points", "P1", "Points for annotation.", GH_ParamAccess.list);
            pManager.AddPointParameter("Seconds Points", "P2", "Points for annotation.", GH_ParamAccess.list);
            pManager.AddNumberParameter("Distances", "D", "Alternating distances in a single list.", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> points = new List<Point3d>();
            List<double> dists = new List<double>();
            bool loop = false;

            DA.GetDataList(0, points);
            DA.GetDataList(1, dists);
            DA.GetData(2, ref loop);

            // Create sequences
            List<Point3d> first = new List<Point3d>(points);
            List<Point3d> second = new List<Point3d>(points);

            // Set end points to FALSE end if not loop
            if (!loop)
            {
                // Open chain: with n points, removing the last from first and the first from
                // second leaves n-1 pairs, e.g. A,B,C gives (A,B),(B,C). With an empty point list,
                // RemoveAt(-1) throws.
                first.RemoveAt(first.Count - 1);
                second.RemoveAt(0);
            }
            // else, add first point
            else
            {
                // Closed loop: second is rotated left by one so the last pair closes back, e.g.
                // A,B,C gives (A,B),(B,C),(C,A), which is n pairs.
                second.RemoveAt(0);
                second.Add(points.First());
            }

            // Generate Distances
            List<double> distances = new List<double>();
            for (int i = 0; i < first.Count; i++)
            {
                // The modulo cycles the distance list: with distances 5 and 8 and four pairs, the
                // output is 5,8,5,8. An empty distance list makes this a division by zero.
                int distIndex = i % dists.Count;
                distances.Add(dists[distIndex]);
            }

            // SetDataList
            DA.SetDataList(0, first);
            DA.SetDataList(1, second);
            DA.SetDataList(2, distances);
        }
        protected override Bitmap Icon => Properties.Resources.dist_pts_000;
    }
}
