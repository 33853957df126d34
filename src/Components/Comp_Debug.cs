/*
 * Hidden Grasshopper component that shows six static geometry lists on the canvas and publishes
 * its integer input through the static index field. Other code can fill GeoBase0 to GeoBase5 and
 * read index. Each solve first writes the input into index and then sends the current contents of
 * the six lists to outputs 0 to 5 in that order, so a list assigned after a solve only appears on
 * the next one. Every instance added to a document is also recorded in the shared DebugComps list.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace MiveMex.Components
{
    public class Comp_Debug : GH_Component
    {
        /// <summary>
        /// Static, so all instances share one value, and whichever instance solved last sets it.
        /// </summary>
        public static int index = -1;

        public static List<GeometryBase> GeoBase0 = null;
        public static List<GeometryBase> GeoBase1 = null;
        public static List<GeometryBase> GeoBase2 = null;
        public static List<GeometryBase> GeoBase3 = null;
        public static List<GeometryBase> GeoBase4 = null;
        public static List<GeometryBase> GeoBase5 = null;


        /// <summary>
        /// Static and shared across documents; AddedToDocument appends each instance as it is
        /// placed.
        /// </summary>
        public static List<Comp_Debug> DebugComps = new List<Comp_Debug>();

        public Comp_Debug() : base("Debug", "Debug", "", "MiveMex", "      Architectural Elements") { }

        public override void AddedToDocument(Grasshopper.Kernel.GH_Document document)
        {
            base.AddedToDocument(document);

            DebugComps.Add(this);
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid => new Guid("7535BA96-327E-4676-9C8C-7629EEA9C914");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("int", "i", "", GH_ParamAccess.item, -1);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("0", "0", "", GH_ParamAccess.list);
            pManager.AddGeometryParameter("1", "1", "", GH_ParamAccess.list);
            pManager.AddGeometryParameter("2", "2", "", GH_ParamAccess.list);
            pManager.AddGeometryParameter("3", "3", "", GH_ParamAccess.list);
            pManager.AddGeometryParameter("4", "4", "", GH_ParamAccess.list);
            pManager.AddGeometryParameter("5", "5", "", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The input registers -1 as its default, but if GetData returns no data, i keeps this
            // 0 and index becomes 0.
            int i = 0;
            DA.GetData(0, ref i);
            index = i;
            DA.SetDataList(0, GeoBase0);
            DA.SetDataList(1, GeoBase1);
            DA.SetDataList(2, GeoBase2);
            DA.SetDataList(3, GeoBase3);
            DA.SetDataList(4, GeoBase4);
            DA.SetDataList(5, GeoBase5);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }
    }
}
