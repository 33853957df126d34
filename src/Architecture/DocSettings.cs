using System;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects.Tables;

using Grasshopper;
using Grasshopper.Kernel;

namespace MiveMex.Architecture
{
  public class DocSettings
  {
    private static DocSettings _settings;

    public RhinoDoc DocObj_Rhino;
    public GH_Document DocObj_GH;

    // Scale Settings
    public double Unit_cm;

    // Geometric Settings

    public double Tolerance;

    public DocSettings() { }
    public DocSettings(RhinoDoc RhinoDocument, GH_Document GrasshopperDocument, IGH_Component Component)
    {
      DocObj_Rhino = RhinoDocument;
      DocObj_GH = GrasshopperDocument;

      Unit_cm = GetUnitCm(RhinoDocument);
    }

    #region Static Functions

    /// <summary>
    /// Lazily creates a single shared instance with no documents set; the setter ignores any value.
    /// </summary>
    public static DocSettings Settings
    {
      get
      {
        if (_settings == null)
        {
          _settings = new DocSettings();
        }

        return _settings;
      }
      set
      { }
    }

    private double GetUnitCm(RhinoDoc RhinoDocument)
    {
      // Unit
      double UnitCm;

      string unitString = RhinoDocument.ModelUnitSystem.ToString();
      // The value is how many document units make one centimetre, e.g. 10 for millimetres; any
      // unit not listed falls back to a tiny placeholder factor.
      if (unitString == "Millimeters") UnitCm = 10;
      else if (unitString == "Centimeters") UnitCm = 1;
      else if (unitString == "Decimeters") UnitCm = 0.1;
      else if (unitString == "Meters") UnitCm = 0.01;
      else if (unitString == "Inches") UnitCm = 0.3937007874015748;
      else UnitCm = 0.0000001;

      return UnitCm;
    }

    public static double UnitScaleFactorFromUnitSystem(UnitSystem unit)
    {
      double InitialScaleInMeters = RhinoMath.UnitScale(unit, UnitSystem.Meters);
      // Gives document units per centimetre, e.g. millimetres: 0.001 m per unit, so 1/0.001/100 =
      // 10.
      double factor = (1 / InitialScaleInMeters) / 100;
      return factor;
    }

    public static void DocUnitScaleFactorAndTolerance(out double scaleFactor, out double tolerance)
    {
      scaleFactor = UnitScaleFactorFromUnitSystem(RhinoDoc.ActiveDoc.ModelUnitSystem);
      tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
    }

    /// <summary>
    /// Converts a tenth of a Milimeter of Curve Length to the Curve's Domain by dividing the domain by the length and then multiplying by the Scale Factor
    /// </summary>
    /// <param name="curve">The curve whose domain the tenth of a milimeter is measured in</param>
    /// <param name="scaleFactor">Scale Factor (document units per centimetre) to multiply by</param>
    /// <returns>Returns the domain step that spans a tenth of a milimeter of the curve's length</returns>
    public static double TenthOfMilimeterInCurveDomain(Curve curve, double scaleFactor)
    {
      double curveLength = curve.GetLength();
      double domainLength = curve.Domain.Length;

      // Parameter per unit of length, scaled and divided by 100; e.g. domain 100 over length 200
      // with factor 10 gives 0.5*10/100 = 0.05.
      return (domainLength / curveLength) * scaleFactor / 100;
    }

    public static bool UnitSystemFromString(string unitStr, out UnitSystem unit)
    {
      // Only the first letter is capitalised, so "METERS" becomes "Meters"; an empty string goes
      // straight to TryParse.
      if (unitStr.Length > 0)
      {
        unitStr = char.ToUpper(unitStr[0]) + unitStr.Substring(1).ToLower();
      }
      return Enum.TryParse<UnitSystem>(unitStr, out unit);
    }
    #endregion
  }


}
