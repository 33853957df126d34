// Stand-in for Rhino's picking (Rhino.Input, Rhino.Input.Custom, Rhino.Commands): answers come from a queue of
// picks that the caller fills first; an empty queue answers as a user pressing Escape.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Commands
{
    /// <summary>How a command or a get ended.</summary>
    public enum Result
    {
        Success,
        Cancel,
        Nothing,
        Failure
    }
}

namespace Rhino.Input
{
    /// <summary>What a get returned.</summary>
    public enum GetResult
    {
        NoResult,
        Cancel,
        Nothing,
        Point,
        Object
    }

    /// <summary>
    /// Prompts for objects and polylines. Each queued pick answers one prompt: a Polyline for GetPolyline,
    /// the ids of the picked document objects (Guid[]) or a click (Point3d) on point objects for
    /// GetMultipleObjects, a Point3d for GetPoint.
    /// </summary>
    public static class RhinoGet
    {
        public static Queue<object> Picks { get; } = new Queue<object>();

        internal static bool Next<T>(out T pick)
        {
            pick = default(T);
            if (Picks.Count == 0 || !(Picks.Peek() is T))
                return false;
            pick = (T)Picks.Dequeue();
            return true;
        }

        public static Commands.Result GetPolyline(out Polyline polyline)
        {
            return Next(out polyline) ? Commands.Result.Success : Commands.Result.Cancel;
        }

        public static Commands.Result GetMultipleObjects(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
        {
            rhObjects = null;
            Guid[] ids;
            if (Next(out Point3d click))
                ids = RhinoDoc.ActiveDoc.Objects.Where(x => !x.IsHidden && x.Geometry is Point p && p.Location.DistanceTo(click) <= RhinoDoc.ActiveDoc.ModelAbsoluteTolerance).Select(x => x.Id).ToArray();
            else if (!Next(out ids))
                return Commands.Result.Cancel;
            rhObjects = ids.Select(id => RhinoDoc.ActiveDoc.Objects.FindId(id))
                .Where(x => x != null && (x.Geometry.ObjectType & filter) != 0)
                .Select(x => new ObjRef(x)).ToArray();
            return rhObjects.Length > 0 ? Commands.Result.Success : Commands.Result.Nothing;
        }
    }
}

namespace Rhino.Input.Custom
{
    /// <summary>Gets one point per call from the queue of picks.</summary>
    public class GetPoint
    {
        private GetResult _result = GetResult.NoResult;
        private Point3d _point = Point3d.Unset;

        public void AcceptPoint(bool enable)
        {
        }

        public void AcceptNothing(bool enable)
        {
        }

        public void AcceptUndo(bool enable)
        {
        }

        public void AcceptNumber(bool enable, bool acceptZero)
        {
        }

        public void ClearDefault()
        {
        }

        public GetResult Get()
        {
            _result = RhinoGet.Next(out _point) ? GetResult.Point : GetResult.Cancel;
            return _result;
        }

        public GetResult Result()
        {
            return _result;
        }

        public Point3d Point()
        {
            return _point;
        }
    }
}
