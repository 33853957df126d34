using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace MiveMex.Architecture
{
  public static class DocMethods
  {
    /// <summary>
    /// Get Grip Point for the InGrip or OutGrip of a Grasshopper Parameter, with an offset
    /// </summary>
    /// <param name="inParam">A Grasshopper parameter object</param>
    /// <param name="getInputGrip">Retrieve InGrip, or OutGrip if false</param>
    /// <param name="offsetX"></param>
    /// <param name="offsetY"></param>
    /// <returns></returns>
    public static System.Drawing.PointF GetParamGripPointF
      (
      IGH_Param param,
      bool getInputGrip,
      float offsetX, float offsetY
      )
    {
      // Grip points are in canvas coordinates; the offsets are added unscaled.
      var grip = getInputGrip ? param.Attributes.InputGrip : param.Attributes.OutputGrip;
      return new System.Drawing.PointF(grip.X + offsetX, grip.Y + offsetY);
    }

    /// <summary>
    /// Add Parameter to Canvas at a defined location
    /// </summary>
    /// <param name="param"></param>
    /// <param name="location"></param>
    public static void AddParamToCanvas
    (
      IGH_Param param, 
      System.Drawing.PointF location
      )
    {
      // Attributes must exist before the object is added and before the pivot is set, since both
      // touch param.Attributes.
      param.CreateAttributes();

      // The false argument adds the object without recording an undo step.
      Grasshopper.Instances.ActiveCanvas.Document.AddObject(param,false);

      param.Attributes.Pivot = location;
      // Layout is expired and then performed so the grips move to the new pivot straight away.
      param.Attributes.ExpireLayout();
      param.Attributes.PerformLayout();
    }

    /// <summary>
    /// Add Parameter to Canvas at a defined location, and connect it to another parameter
    /// </summary>
    /// <param name="param"></param>
    /// <param name="location"></param>
    /// <param name="ConnectToParameters"></param>
    /// <param name="isParameterReceipient"></param>
    public static void AddParamToCanvas
      (
      IGH_Param param, 
      System.Drawing.PointF location,
      IEnumerable<IGH_Param> ParamsToConnect, 
      bool paramIsRecipient
      )
    {
      param.CreateAttributes();

      Grasshopper.Instances.ActiveCanvas.Document.AddObject(param, false);

      param.Attributes.Pivot = location;
      param.Attributes.ExpireLayout();
      param.Attributes.PerformLayout();

      // Each link is written on both sides, sources on one parameter and recipients on the other,
      // so the wiring is consistent in both directions.
      if (paramIsRecipient)
      {
        foreach (var pConnect in ParamsToConnect)
        {
          param.Sources.Add(pConnect);
          pConnect.Recipients.Add(param);
        }
      }
      else
      {
        foreach (var pConnect in ParamsToConnect)
        {
          param.Recipients.Add(pConnect);
          pConnect.Sources.Add(param);
        }
      }
    }

    /// <summary>
    /// Refreshes a list of Grasshopper Parameters and Adds them to the canvas if it doesn't exist
    /// </summary>
    /// <param name="Params">A List of Grasshopper Parameters</param>
    /// <param name="param2conect">A Grasshopper Parameter to nudge and connect new parameters to</param>
    /// <param name="Data2Add">Data to be added to the PersistentData of the Grasshopper Parameter</param>
    /// <param name="toInput">If true, connect the new parameter as a recipient of the sources of param2conect</param>
    /// <param name="offsetOnX">Offset of the Parameter on X</param>
    public static void RefreshOrAddParameters
      (
      ref List<Param_StructurePath> Params,
      IGH_Param param2connect,
      GH_Structure<GH_StructurePath> Data2Add,
      bool toInput,
      float offsetOnX
      )
    {
      // The list passed in is always emptied first; its earlier contents are discarded.
      Params.Clear();
      // Only floating parameters of exactly this type count; subclasses and parameters embedded in
      // components are skipped. They are looked for on the side they were connected to.
      foreach (
        var param
        in
          (toInput ? param2connect.Recipients : param2connect.Sources)
          .Where(x => (x.GetType() == typeof(Param_StructurePath) && x.Kind == GH_ParamKind.floating))
          .ToList()
        )
      {
        Params.Add(param as Param_StructurePath);
      }

      // Add Parameter if nothing from certain type is found ↑
      if (!Params.Any())
      {
        var newParam = new Param_StructurePath();
        newParam.SetPersistentData(Data2Add);

        var gripPos = DocMethods.GetParamGripPointF(param2connect, toInput, offsetOnX, 0);

        DocMethods.AddParamToCanvas(newParam, gripPos, new IGH_Param[] { param2connect }, toInput);
        Params.Add(newParam);
        return;
      }

      // Otherwise, refresh values
      if (Params.Any())
      {
        // Every matching parameter is given a full copy of the data; old persistent data is
        // cleared, so branches never accumulate across refreshes.
        Params[0].OnPingDocument();

        for (int i = 0; i < Params.Count(); i++)
        {
          Params[i].PersistentData.Clear();

          foreach (var path in Data2Add.Paths)
          {
            var branch = Data2Add.get_Branch(path);

            // Each branch is copied into a fresh array before appending, and the path of every
            // branch is kept.
            GH_StructurePath[] sp = new GH_StructurePath[branch.Count];
            branch.CopyTo(sp, 0);
            Params[i].PersistentData.AppendRange(sp, path);
          }
        }
      }
    }

    /// <summary>
    /// Refreshes a list of Grasshopper Parameters and Adds them to the canvas if it doesn't exist
    /// </summary>
    /// <param name="Params">A List of Grasshopper Parameters</param>
    /// <param name="param2conect">A Grasshopper Parameter to nudge and connect new parameters to</param>
    /// <param name="Data2Add">Data to be added to the PersistentData of the Grasshopper Parameter</param>
    /// <param name="toInput">If true, connect the new parameter as a recipient of the sources of param2conect</param>
    /// <param name="offsetOnX">Offset of the Parameter on X</param>
    public static void RefreshOrAddParameters
      (
      ref List<Param_Integer> Params,
      IGH_Param param2connect,
      GH_Structure<GH_Integer> Data2Add,
      bool toInput,
      float offsetOnX
      )
    {
      Params.Clear();
      foreach (
        var param
        in
          (toInput ? param2connect.Recipients : param2connect.Sources)
          .Where(x => (x.GetType() == typeof(Param_Integer) && x.Kind == GH_ParamKind.floating))
          .ToList()
        )
      {
        Params.Add(param as Param_Integer);
      }

      // Add Parameter if nothing from certain type is found ↑
      if (!Params.Any())
      {
        var newParam = new Param_Integer();
        newParam.SetPersistentData(Data2Add);

        var gripPos = DocMethods.GetParamGripPointF(param2connect, toInput, offsetOnX, 0);

        DocMethods.AddParamToCanvas(newParam, gripPos, new IGH_Param[] { param2connect }, toInput);
        Params.Add(newParam);
        return;
      }

      // Otherwise, refresh values
      if (Params.Any())
      {
        // Same refresh as the structure-path version, for integer data.
        for (int i = 0; i < Params.Count(); i++)
        {
          Params[i].PersistentData.Clear();

          foreach (var path in Data2Add.Paths)
          {
            var branch = Data2Add.get_Branch(path);

            GH_Integer[] sp = new GH_Integer[branch.Count];
            branch.CopyTo(sp, 0);
            Params[i].PersistentData.AppendRange(sp, path);
          }
        }
      }
    }

  }
}
