using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace MiveMex.GH_Custom
{
	#region OBJECT WITH DATUM PLANE
	/// <summary>
	/// <para>Any modifiable object (Curve or Brep) that has a reference datum plane for</para> 
	/// <para>which any associated should calculate relative to it.</para>
	/// </summary>
	public interface IObjectWithPlane 
	{
		Plane Plane { get; }
	}

	/// <summary>
	/// Helpers for geometry that may carry its own datum plane.
	/// </summary>
	public static class ObjectWithPlane
	{
		/// <summary>
		/// True when every item carries a valid datum plane of its own.
		/// </summary>
		public static bool DoAllHavePlanes(IEnumerable<IGH_GeometricGoo> geos)
		{
			return geos.All(x => x is IObjectWithPlane o && o.Plane.IsValid);
		}
	}
	#endregion
}
