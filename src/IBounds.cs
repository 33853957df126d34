using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace MiveMex
{
	#region IBounds
	/// <summary>
	/// <para>Any object that has bounds in two coordinate directions BY default X,Y and that domain in those</para>
	/// <para>directions is adjustable by an external script/method. </para>
	/// <para>* REMEMBER TO ASSIGN ALL PARAMETERS IN ASSOCIATION* </para>
	/// </summary>
	public interface IBounds
	{
		/// <summary>
		/// Implementers must keep Bounds consistent by calling AssignIntervals after any change to
		/// their geometry.
		/// </summary>
		Bounds Bounds { get; }
		void AssignIntervals();
	}
	#endregion
}
