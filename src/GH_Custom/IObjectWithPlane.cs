using Grasshopper.Kernel;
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
	#endregion
}
