/*
 * Defines the contracts of the polysegment system. A polysegment holds a list of line and arc
 * segments, exposes its start and end points and its closure and type flags, and can produce and
 * transform a curve. Segments and polysegments both expose bounds, and segments can also serialize
 * themselves.
 */
using System.Collections.Generic;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace MiveMex
{
	#region I-POLYSEGMENT for Polysegment System
	public interface IPolySegment : IBounds
	{

		List<ISegment> Segments { get; } //BOTH LINES AND ARCS

		Point3d LineAtStart { get; } //FIRST LINE

		Point3d LineAtEnd { get; }

		Point3d PointAtStart { get; } //FIRST MAIN POINT (NO OFFSET)

		Point3d PointAtEnd { get; }

		bool IsClosed { get; }
		bool IsPolyline { get; }

		bool IsPolyCurve { get; }

		bool IsMixedSegment { get; }

		Curve Curve { get; }

		Curve ProduceCurve();

		void Transform(Transform xform);
	}
	#endregion

	#region I-SEGMENT for Polysegment System
	public interface ISegment : IBounds
	{
		Point3d PointAtStart { get; }
		Point3d PointAtEnd { get; }
		bool IsLine { get; }
		Curve ProduceCurve();

		void Transform(Transform xform);

		bool Write(GH_IWriter writer);

		bool Read(GH_IReader reader);
	}
	#endregion

	#region I - WALL END for Polysegment System
	/// <summary>
	/// Describes one end of a wall: its two side polysegments, its end and side points, its tangent
	/// direction, its sort keys, and its intersection and reverse flags.
	/// </summary>
	public interface IWallEnd {

		List<PolySegment> TempPolySegmentsAtEnd { get; }
		PolySegment Curve_R { get; }
		PolySegment Curve_L { get; }
		Wall2d Wall { get; }

		AngularDirection2d TangentAngularDir { get; }
		Point3d EndPoint { get; }
		Point3d PointAtRIGHT { get; }
		Point3d PointAtLEFT { get; }

		double sortTotal { get; }
		double sortX { get; }

		bool DoesIntersect { get; set; }
		bool Reverse { get; set; }
		bool IsStart { get; }
	} 
	#endregion
}
