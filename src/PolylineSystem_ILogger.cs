/*
 * Declares objects that expose a Logger, and the three outcome levels a log entry can take.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;

namespace MiveMex
{
	#region I-LOGGER for Polysegment System
	public interface ILogger
	{
		Logger Logger { get; }
	}

	public enum LogType
	{ Success, Warning, Error }
	#endregion

}
