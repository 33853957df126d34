/*
 * Collects the string constants that place this library's Grasshopper components on the main tab,
 * in subcategory panels and under short parameter nicknames. SubCategories holds the panel names,
 * ComponentSubCategories points each component at one of them, and ParamNicknames gives the short
 * labels for standard and custom parameter types.
 */
using System;
using Grasshopper.Kernel;

namespace MiveMex
{
	/// <summary>
	/// Holds the category, subcategory and parameter nickname names of this library.
	/// </summary>
	public static class Naming
	{
		#region LIBRARY CATEGORIES

		/// <summary>
		/// Change this constant to create your own Main Category. It will define
		/// your library tab.
		/// </summary>
		public const string MainCategory = "MiveMex";

		//This class defines the subcategory names
		public class SubCategories
		
		{
			/// <summary>
			/// Leading spaces are part of each name, running from six down to none. Under ordinal
			/// ordering a space sorts before any letter, so the padded names come before the
			/// unpadded ones, most-padded first.
			/// </summary>
			public const string ArchElements = "      Architectural Elements";
			public const string StructureTools = "     Structure Tools";
			public const string ModellingTools = "    Modelling Tools";
			public const string PlacementTools = "   Placement Tools";
			public const string DrawingTools = "  Drawing Tools";
			public const string ObjectTools = "Object Tools";
			public const string Parameter = "Parameter Tools";
			public const string LibraryTools = "Library Tools";
			public const string Profile_Section = " Profiles";
			public const string Staircase = "Staircase";
			public const string Preview = "Preview Tools";
		
		}
	
		//This class defines the exact subcategory to route each component to
		public class ComponentSubCategories
		{
		
		
			#region PARAMETER TOOLS
			/// <summary>
			/// Each entry refers to a SubCategories constant rather than repeating the text. A
			/// component changes panel by pointing it at another constant, and renaming a panel
			/// updates every component in it. The entries in this region go to Object Tools and
			/// Modelling Tools, not to the Parameter panel.
			/// </summary>
			public const string MBrepParam = SubCategories.ObjectTools;
			public const string MObjectParam = SubCategories.ObjectTools;
			public const string MProfileParam = SubCategories.ModellingTools;
			public const string MSectionParam = SubCategories.ModellingTools;
			#endregion
		
			#region ARCHITECTURAL ELEMENTS
			public const string WallConst = SubCategories.ArchElements;
			public const string WallData = SubCategories.ArchElements;
			public const string StairConst = SubCategories.ArchElements;
			public const string StairData = SubCategories.ArchElements;
			public const string RailConst = SubCategories.ArchElements;
			public const string RoofConst = SubCategories.ArchElements;
			#endregion
		
			#region OBJECT TOOLS
			public const string MBrepConst = SubCategories.ObjectTools;
			public const string MBrepDeconst = SubCategories.ObjectTools;
			public const string MObjectConst = SubCategories.ObjectTools;
			public const string MObjectDeconst = SubCategories.ObjectTools;
			public const string MObjectDiff  = SubCategories.ObjectTools;
			public const string MObjectOrient = SubCategories.ObjectTools;
			#endregion
			
			#region MODELLING TOOLS
			public const string MProfConst = SubCategories.ModellingTools;
			public const string MProfDeconst  = SubCategories.ModellingTools;
			public const string MSectionConst = SubCategories.ModellingTools;
			public const string MSectionDeconst = SubCategories.ModellingTools;
			public const string CurveOffset = SubCategories.ModellingTools;
			public const string CurveDivide = SubCategories.ModellingTools;
			public const string CurveDivideOpts = SubCategories.ModellingTools;
			public const string MSectionExtrude = SubCategories.ModellingTools;
			public const string MSectionSweep = SubCategories.ModellingTools;
			#endregion
		
			#region DRAWING TOOLS
			public const string DrawingPlan = SubCategories.DrawingTools;
			public const string DrawingSection = SubCategories.DrawingTools;
			#endregion
		
			#region LIBRARY TOOLS
			public const string LibraryAdd = SubCategories.LibraryTools;
			public const string LibraryGet = SubCategories.LibraryTools;
			#endregion
		
			#region STRUCTURE TOOLS
			/// <summary>
			/// GridLine is the only component routed to Structure Tools.
			/// </summary>
			public const string GridLine = SubCategories.StructureTools;
			#endregion
		}
		
		#endregion LIBRARY CATEGORIES

		#region PARAMETER/INPUT/OUTPUT NICKNAMES

		public class ParamNicknames
		{
			#region GRASSHOPPER GEOMETRY

			/// <summary>
			/// Short labels for standard Rhino geometry inputs and outputs.
			/// </summary>
			public const string Plane = "Pl";
			public const string Point = "Pt";
			public const string Brep = "B";
			public const string Curve = "C";
			public const string ClosedCurve = "CC";
			public const string RailCurve = "RC";

			#endregion GRASSHOPPER GEOMETRY

			#region CUSTOM TYPES

			/// <summary>
			/// Short labels for this library's custom parameter types.
			/// </summary>
			public const string MBrep = "MB";
			public const string MObject = "MO";
			public const string MProfile = "MP";

			public const string MSection = "MS";

			public const string WData = "WD";
			public const string NBrep = "NB";

			#endregion CUSTOM TYPES
		}

		#endregion PARAMETER/INPUT/OUTPUT NICKNAMES
	}
}
