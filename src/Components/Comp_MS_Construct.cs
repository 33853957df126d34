/*
 * Groups a list of MaterialProfiles into one MaterialSection with a single reference plane and a
 * name. When a plane is plugged in, it is always passed with all the profiles. Without a plane, a
 * section can only be built from exactly one profile. With zero or several profiles and no plane,
 * it reports an error and outputs nothing. The name is set on the section after it is constructed.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;

using MiveMex.Parameters;
using MiveMex.Properties;
using Rhino.Geometry;
using MiveMex.Architecture;

namespace MiveMex.Components
{
    public class Comp_MS_Construct : GH_Component
    {
        public Comp_MS_Construct()
          : base("Material Section Construct", "|MSection|",
              "Construct a material section object comprised of multiple material profiles and has plane data. Material data inside these objects is for making the process of baking multiple objects to different layers easier. The plane data is for making it easier to produce, orient and use the profile curves in different ways. ",
              "MiveMex", "Object Tools")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override System.Drawing.Bitmap Icon => Resources.mSect_const_008;

        public override Guid ComponentGuid => new Guid("eaee6c0d-b9f9-469a-9619-b59b91e6d04d");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialProfile(), "Material Profiles", "MP", "Profile curves with material data. This can also be closed planar curves.", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Reference Plane", "Pl", "Reference plane for operations like orient, sweep and loft. This plane is used for all the material profile objects inside this material section. Even if the material profiles have different planes with different origins, this one will be used instead.\n(Plane origin location is important because it will be used as a reference point during different operations.)Plane Y-Axis should be the relative upwards vector of the profile curves. Locating all the profile curves on the XY-Plane is advised. If this is the case, you can plug in a reference point to this parameter.", GH_ParamAccess.item);
            // Because N has the default "Unnamed", the name normally comes from here, not from the
            // empty starting value in SolveInstance.
            pManager.AddTextParameter("Section Name", "N", "Name of the material section. (This doesn't do anything for now. But we can add some functionality to this later on.)", GH_ParamAccess.item, "Unnamed");


            //Optional Input params
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_MaterialSection(), "Material Section", "MS", "Multiple profile curves with different materials and a single reference plane (with reference point as its origin).", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<MaterialProfile> mProfiles = new List<MaterialProfile>();
            Plane plane = Plane.Unset;
            // string.Empty is only a starting value for the ref read; the input's default normally
            // replaces it.
            string name = string.Empty;

            DA.GetDataList(0, mProfiles);
            // hasPlane is false when the optional plane input is empty, and it is the first thing
            // the branch below checks.
            bool hasPlane = DA.GetData(1, ref plane);
            DA.GetData(2, ref name);

            MaterialSection materialSection = new MaterialSection();

            // The plane is checked before the profile count, so a plugged-in plane is used even
            // when there is only one profile.
            if (hasPlane)
            {
                materialSection = new MaterialSection(mProfiles, plane);
            }
            else if (mProfiles.Count == 1)
            {
                materialSection = new MaterialSection(mProfiles[0]);
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "If there are more than one profile, a reference plane should be plugged in.");
                // Returning here skips SetData, so the output stays empty and SectionName is never
                // assigned.
                return;
            }
            // SectionName is assigned after whichever constructor ran, so every successful path
            // carries the input name.
            materialSection.SectionName = name;
            DA.SetData(0, materialSection);
        }
    }
}
