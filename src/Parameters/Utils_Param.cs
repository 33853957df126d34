/*
 * Validates how Grasshopper component inputs and outputs are wired, and edits the stored
 * (persistent) data of point and curve parameters. Each wiring check returns a bool and, on
 * failure, fills a log string with a message for the user; CheckAllButtonParams collects per-input
 * results from CheckButtonParam into two parallel lists. The data helpers rely on
 * GeometricGooIsNull to skip empty items, and they rewrite branches of PersistentData in place:
 * removing duplicates or picked points, internalising, or baking. The interactive methods minimise
 * the Grasshopper editor window, run a Rhino prompt, and then restore the window. Several of them
 * add temporary points or curves to the active Rhino document while the prompt runs and delete
 * them afterwards.
 */
using System;
using System.Linq;

namespace MiveMex.Parameters
{
    public class Utils_Param
    {
        /// <summary>
        /// Returns true only when every listed input passes CheckButtonParam. Each index is used
        /// directly on comp.Params.Input, so it must be in range. LogList gets one entry per index,
        /// in order. On success the list is returned with its empty strings; on failure only the
        /// messages are left. Example: indices {0,2}, where input 2 has two sources, give
        /// SuccessList {true,false} and LogList {"",msg}, so the method returns false and LogList
        /// becomes {msg}.
        /// </summary>
        public static bool CheckAllButtonParams(Grasshopper.Kernel.IGH_Component comp, System.Collections.Generic.List<int> ButtonParamIndices, out System.Collections.Generic.List<string> LogList)
        {
            System.Collections.Generic.List<bool> SuccessList = new System.Collections.Generic.List<bool>();

            LogList = new System.Collections.Generic.List<string>();

            foreach (int index in ButtonParamIndices)
            {
                Utils_Param.CheckButtonParam_AddResultsToLists(comp.Params.Input[index], ref SuccessList, ref LogList);
            }
            
            if (!SuccessList.Contains(false))
            {
                return true; 
            }
            else
            {
                // Passing inputs add string.Empty, so removing those entries leaves only the
                // failure messages.
                LogList.RemoveAll(x => x == string.Empty);
                return false;
            }

        }

        /// <summary>
        /// Appends the result and the log of one check together, so the two lists stay the same
        /// length and their entries stay paired by position.
        /// </summary>
        public static void CheckButtonParam_AddResultsToLists(Grasshopper.Kernel.IGH_Param param, ref System.Collections.Generic.List<bool> SuccessList, ref System.Collections.Generic.List<string> LogList)
        {
            bool successBool = false;
            string partLog = string.Empty;
            successBool = Utils_Param.CheckButtonParam(param, out partLog);
            SuccessList.Add(successBool); LogList.Add(partLog);
        }

        /// <summary>
        /// An input passes when nothing is connected to it, or when its single source is a button
        /// whose normal expression is "false" and whose pressed expression is "true". Otherwise log
        /// holds a message naming param.Name. An input with no source returns true straight away
        /// with an empty log.
        /// </summary>
        public static bool CheckButtonParam(Grasshopper.Kernel.IGH_Param param, out string log)
        {
            log = string.Empty;

            if (!param.Sources.Any())
            {
                return true;
            }
            else
            {
                if (param.SourceCount > 1)
                {
                    log = $"\"{param.Name}\" parameter has more than one input." ;
                    return false;
                }
                else
                {
                    if ((param.Sources[0]) is Grasshopper.Kernel.Special.GH_ButtonObject button)
                    {
                        // The comparison ignores case, so "False" or "TRUE" pass. The
                        // non-short-circuit | evaluates both sides, and either mismatch fails the
                        // check.
                        if (button.ExpressionNormal.ToLower() != "false" | button.ExpressionPressed.ToLower() != "true")
                        {
                            log = $"The button plugged in to the \"{param.Name}\" parameter should have a normal state of false and a pressed state of true.";
                            return false;
                        }
                    }
                    else
                    {
                        log = $"Only a button should be plugged in to the\"{param.Name}\" parameter.";
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The as cast gives null when param is not a T, so convertedParam is null exactly when
        /// this returns false.
        /// </summary>
        public static bool CheckParamType< T>(Grasshopper.Kernel.IGH_Param param, out T convertedParam) where T: class, Grasshopper.Kernel.IGH_Param
        {
            convertedParam = param as T;
            if (convertedParam == null) return false;
            else return true;
        }
        
        /// <summary>
        /// Checks an output: it must have exactly one recipient, and that recipient must be a
        /// floating parameter of type T whose only source is this output. parameterType appears
        /// only in the messages. Zero recipients produce the connect-and-refresh instructions; two
        /// or more recipients produce a different message.
        /// </summary>
        public static bool CheckParamOutput<T>(Grasshopper.Kernel.IGH_Param param, string parameterType, out string log) where T : class, Grasshopper.Kernel.IGH_Param
        {
            log = string.Empty;

            if (!param.Recipients.Any())
            {
                log = $"Connect the output of this component to a floating {parameterType} parameter. " +
                      $"\n(The {parameterType}parameter shouldn't have any other sources connected to it.)" +
                   $"\nIf one is already input, refresh the component for the changes to apply. Plugging or unplugging anything would be enough to refresh the component.";
                return false;
            }
            else
            {
                if (param.Recipients.Count != 1)
                {
                    log = "Only one parameter should be connected to the output of this component.";
                    return false;
                }
                else
                {
                    Grasshopper.Kernel.IGH_Param recipient = param.Recipients[0];
                    bool isType = CheckParamType<T>(recipient);
                    bool isFloating = CheckParamIfFloating(recipient);

                    // The recipient must be a floating parameter of type T with this output as its
                    // only source.
                    if (!isType || !isFloating || recipient.SourceCount != 1)
                    {
                        log = $"The parameter connected to the output of this component should be floating, {parameterType} parameter and it should not have any other source.";
                        return false;
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Checks an input in three steps: it has at least one source, it has exactly one source,
        /// and that source is floating and of type T. log holds the message from the first step
        /// that fails. A failure in the last step sets its message here, while the first two steps
        /// set their own.
        /// </summary>
        public static bool CheckParamIfOneSource_CheckSourceIfFloating_Type<T>(Grasshopper.Kernel.IGH_Param param, out string log) where T : class, Grasshopper.Kernel.IGH_Param
        {
            log = string.Empty;

            // When this fails, log already holds the message from CheckParamForAnySource.
            if (!CheckParamForAnySource(param, out log)) return false;
            else
            {
                if (CheckParamIfSingleSource(param, out log))
                {
                    var srcParam = param.Sources[0];
                    if (!((CheckParamIfFloating(srcParam) && CheckParamType<T>(srcParam))))
                    {
                        log = $"The parameter connected to the " +
                        $"\n{param.NickName}\" Parameter of this component should be floating, it should be a {param.Name} parameter and it should not have any other sources.";
                        return false;
                    }
                }
                else return false;
            }
            return true;
        }
        
        /// <summary>
        /// Returns false with a message telling the user to connect a floating parameter when param
        /// has no sources. Any number of sources passes this check.
        /// </summary>
        public static bool CheckParamForAnySource(Grasshopper.Kernel.IGH_Param param, out string log)
        {
            log = string.Empty;

            if (!param.Sources.Any())
            {
                log = $"Connect a floating {param.Name} parameter to the " +
                   $"\n{param.NickName}\" Parameter. " +
                   $"\n(The {param.Name}parameter shouldn't have any other sources connected to it.)";
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// True only for exactly one recipient; zero and two or more both give false.
        /// </summary>
        public static bool CheckParamIfSingleRecipient(Grasshopper.Kernel.IGH_Param param)
        {
            if (param.Recipients.Count == 1) return true;
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Fails for zero sources as well as for two or more, giving the same message in both
        /// cases.
        /// </summary>
        public static bool CheckParamIfSingleSource(Grasshopper.Kernel.IGH_Param param, out string log)
        {
            log = string.Empty;

            if (param.Sources.Count != 1)
            {
                log = $"Only one parameter should be connected to the " +
                   $"\n{param.NickName}\" Parameter.";
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Same test as the overload with an out parameter, for callers that only need the bool.
        /// </summary>
        public static bool CheckParamType<T>(Grasshopper.Kernel.IGH_Param param) where T : class, Grasshopper.Kernel.IGH_Param
        {
            var conv = param as T;
            if (conv == null) return false;
            else return true;
        }
        
        /// <summary>
        /// A floating parameter stands on its own on the canvas rather than belonging to a
        /// component's inputs or outputs.
        /// </summary>
        public static bool CheckParamIfFloating(Grasshopper.Kernel.IGH_Param param)
        {
            return param.Kind == Grasshopper.Kernel.GH_ParamKind.floating;
        }

        /// <summary>
        /// Decides whether the stored data counts as referenced by looking at the first item that
        /// GeometricGooIsNull does not reject. Empty data, or data with no usable item, counts as
        /// referenced (true). Only that first item decides, so mixed referenced and internal data
        /// takes the kind of whichever usable item comes first.
        /// </summary>
        public static bool CheckParamDataRef<T>(Grasshopper.Kernel.GH_PersistentGeometryParam<T> geoParam) where T: class, Grasshopper.Kernel.Types.IGH_GeometricGoo
        {
            bool isRef = true;
            if (geoParam.PersistentData.Any())
            {
                T firstGeo = geoParam.PersistentData.FirstOrDefault
                    (x => !GeometricGooIsNull(x));
                if (firstGeo != null) isRef = firstGeo.IsReferencedGeometry;
            }
            return isRef;
        }

        /// <summary>
        /// Applies the same first-usable-item rule to any sequence. The GetGhPoints and GetGhCurves
        /// overloads use it to decide whether to add temporary objects to the document.
        /// </summary>
        public static bool CheckDataIfRef<T>(System.Collections.Generic.IEnumerable<T> GeoStructure) where T: class, Grasshopper.Kernel.Types.IGH_GeometricGoo
        {
            bool isRef = true;
            if (GeoStructure.Any())
            {
                T firstGeo = GeoStructure.FirstOrDefault
                    (x => !GeometricGooIsNull(x));
                if (firstGeo != null) isRef = firstGeo.IsReferencedGeometry;
            }
            return isRef;
        }

        public static bool RemoveNulls<T>(ref Grasshopper.Kernel.GH_PersistentGeometryParam<T> geoParam) where T: class, Grasshopper.Kernel.Types.IGH_GeometricGoo
        {
            // The matches are copied into a list first, so the removal loop does not walk the
            // structure it is editing. Returns false, with nothing changed, when no item is
            // null-like.
            var geosToRemove = geoParam.PersistentData.Where(x => GeometricGooIsNull(x)).ToList();
            if (!geosToRemove.Any()) return false;
            
            foreach (var geo in geosToRemove)
            {
                geoParam.PersistentData.RemoveData(geo);
            }
            return true;
        }

        /// <summary>
        /// Removes duplicate points from the stored data and returns true if any were removed. Two
        /// points are duplicates when they share a non-empty ReferenceID, or when both are valid
        /// and have equal coordinates. In each group, the first match in PersistentData order is
        /// kept. Example: stored points A(1,0,0), B(1,0,0), C(2,0,0). At i=0 the matches for A are
        /// {A,B}, so B leaves the parameter and the snapshot. At i=1 the item is C, which has only
        /// itself as a match.
        /// </summary>
        public static bool RemoveDuplicates_GhPoints(ref Grasshopper.Kernel.Parameters.Param_Point pointParam)
        {
            // Works on a flattened snapshot; each duplicate removed from the parameter is taken
            // out of it too, so the loop visits every kept item.
            var goos = pointParam.PersistentData.AllData(true).ToList();

            System.Collections.Generic.List<Grasshopper.Kernel.Types.GH_Point> removedPoints = new System.Collections.Generic.List<Grasshopper.Kernel.Types.GH_Point>();
            bool foundAny = false;

            for (int i = 0; i < goos.Count; i++)
            {
                Grasshopper.Kernel.Types.GH_Point geom = goos[i] as Grasshopper.Kernel.Types.GH_Point;

                #region  FirstMethod:ReferenceIDs
                // Internal points have an empty ReferenceID, so they skip this test; otherwise
                // every internal point would match every other one.
                if (geom.ReferenceID != System.Guid.Empty)
                {
                    var matchingGeometries = pointParam.PersistentData.
                        Where(x => x.ReferenceID == geom.ReferenceID).ToList();
                    if (matchingGeometries.Count>1)
                    {
                        foundAny = true;
                        // Dropping the first match means the earliest item in PersistentData
                        // survives and only later copies are removed.
                        matchingGeometries.RemoveAt(0);//dont remove first

                        removedPoints.AddRange(matchingGeometries);

                        foreach (var duplicate in matchingGeometries)
                        {
                            pointParam.PersistentData.RemoveData(duplicate);

                            goos.Remove(duplicate);
                        }
                    }

                }

                #endregion
                #region SecondMethod:Valid Geometries - Also catches the Same and not deleted during creation

                // Valid points at the same location are duplicates, internal or referenced.
                if (geom.IsValid)
                {
                    // Point3d equality compares coordinates exactly, so points that differ by any
                    // tiny amount are all kept.
                    var matchingGeometries = pointParam.PersistentData
                        .Where(x => x.IsValid & x.Value == geom.Value).ToList();
                    if (matchingGeometries.Count > 1)
                    {
                        foundAny = true;
                        matchingGeometries.RemoveAt(0);//dont remove first

                        removedPoints.AddRange(matchingGeometries);

                        foreach (var duplicate in matchingGeometries)
                        {
                            pointParam.PersistentData.RemoveData(duplicate);

                            goos.Remove(duplicate);
                        }
                    }
                }


                #endregion
            }
            return foundAny;
        }
        
        /// <summary>
        /// Prompts for a polyline in Rhino and returns its segments as lines, one per pair of
        /// consecutive vertices. Any result other than Success (for example a cancel) returns an
        /// empty list.
        /// </summary>
        public static System.Collections.Generic.List<Rhino.Geometry.Line> ProduceNewLines()
        {
            Rhino.Geometry.Polyline Pol;
            var result = Rhino.Input.RhinoGet.GetPolyline(out Pol);

            var NewLines = new System.Collections.Generic.List<Rhino.Geometry.Line>();
            if (result == Rhino.Commands.Result.Success)
            {
                NewLines.AddRange(Pol.GetSegments().ToArray());
            }

            return NewLines;
        }

        /// <summary>
        /// Lets the user click any number of new points, each shown at once in a dark blue preview.
        /// Every click is also added to the Rhino document as a hidden point, and the hidden points
        /// are shown again after the prompt ends. With isReference set, the result references those
        /// Rhino objects, which stay in the document. Otherwise the result holds internal copies of
        /// the coordinates, and the Rhino objects are deleted.
        /// </summary>
        public static System.Collections.Generic.List<Grasshopper.Kernel.Types.GH_Point> NewGhPoints(bool isReference)
        {
            System.Collections.Generic.List<Grasshopper.Kernel.Types.GH_Point> GhPoints 
                = new System.Collections.Generic.List<Grasshopper.Kernel.Types.GH_Point>();
            System.Collections.Generic.List<Rhino.Geometry.Point3d> pnts = new System.Collections.Generic.List<Rhino.Geometry.Point3d>();

            // The editor is minimised so the Rhino viewport is available for picking; every exit
            // path below restores it to Normal.
            Grasshopper.Instances.DocumentEditor.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            Rhino.Input.Custom.GetPoint gp = new Rhino.Input.Custom.GetPoint();
            gp.AcceptPoint(false);
            // Accepting nothing lets the user press Enter to end the prompt. That, like Escape or
            // undo, gives a result other than Point, which ends the loop.
            gp.AcceptNothing(true);
            gp.AcceptUndo(true);
            gp.AcceptNumber(false, false);
            gp.ClearDefault();
            gp.Get();
            Rhino.Input.GetResult result = gp.Result();

            // If the first prompt produces no point, the method returns an empty list and adds
            // nothing to the document.
            if (result != Rhino.Input.GetResult.Point)
            {
                Grasshopper.Instances.DocumentEditor.WindowState = System.Windows.Forms.FormWindowState.Normal;
                return GhPoints;
            }

            Grasshopper.Kernel.GH_PreviewUtil previewUtil = new Grasshopper.Kernel.GH_PreviewUtil();
            previewUtil.WireColour = System.Drawing.Color.DarkBlue;
            previewUtil.Enabled = true;
            previewUtil.Clear();
            previewUtil.Redraw();
            System.Collections.Generic.List<Rhino.DocObjects.RhinoObject> rhObjls = new System.Collections.Generic.List<Rhino.DocObjects.RhinoObject>();
            // Each pass records one pick, then prompts again. The loop continues while the user
            // keeps clicking points.
            while (result == Rhino.Input.GetResult.Point)
            {
                var pnt = gp.Point();
                pnts.Add(pnt);
                previewUtil.AddPoint(pnt);
                previewUtil.Redraw();
                Rhino.RhinoDoc.ActiveDoc.Views.Redraw();

                // Every pick becomes a real Rhino object here, whatever isReference is. The object
                // is hidden until picking ends and is found again so it can be shown or deleted
                // later.
                Guid id = Rhino.RhinoDoc.ActiveDoc.Objects.AddPoint(pnt);
                Rhino.DocObjects.RhinoObject rhObj = Rhino.RhinoDoc.ActiveDoc.Objects.Find(id);
                rhObjls.Add(rhObj);
                Rhino.RhinoDoc.ActiveDoc.Objects.Hide(id, true);

                gp.Get();
                result = gp.Result();

            }
            // The preview is cleared and redrawn before it is disabled, so no picked points stay
            // drawn.
            previewUtil.Clear();
            previewUtil.Redraw();
            previewUtil.Enabled = false;

            Grasshopper.Instances.DocumentEditor.WindowState = System.Windows.Forms.FormWindowState.Normal;
            // The hidden points are shown before the branch below, so in the reference case the
            // referenced objects end up visible.
            rhObjls.ForEach(x => Rhino.RhinoDoc.ActiveDoc.Objects.Show(x, true));


            if (isReference)
            {
                rhObjls.ForEach(x => GhPoints.Add(new Grasshopper.Kernel.Types.GH_Point(x.Id)));

                Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
            }
            else
            {
                pnts.ForEach(x => GhPoints.Add(new Grasshopper.Kernel.Types.GH_Point(x)));

                foreach (Rhino.DocObjects.RhinoObject item in rhObjls)
                {
                    Rhino.RhinoDoc.ActiveDoc.Objects.Delete(item);
                }

            }

            return GhPoints;
        }

        /// <summary>
        /// Asks the user to select existing Rhino points. A failed or cancelled selection, or a
        /// null objRef, returns an empty list. With isReference false, the location of each point
        /// is copied into an internal GH_Point; with it true, each GH_Point refers to the selected
        /// object by ID.
        /// </summary>
        public static System.Collections.Generic.List<Grasshopper.Kernel.Types.GH_Point> GetGhPoints(bool isReference)
        {

            Grasshopper.Instances.DocumentEditor.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            Rhino.Commands.Result rs = Rhino.Input.RhinoGet.GetMultipleObjects("Choose multiple points.",
                   true, Rhino.DocObjects.ObjectType.Point, out Rhino.DocObjects.ObjRef[] objRef);
            Grasshopper.Instances.DocumentEditor.WindowState = System.Windows.Forms.FormWindowState.Normal;

            var Points = new System.Collections.Generic.List<Grasshopper.Kernel.Types.GH_Point>();

            if (rs != Rhino.Commands.Result.Success || objRef == null) return Points;

            var objRefls = objRef.ToList();

            if (!isReference)
            {
                objRefls.ForEach(x => Points.Add(new Grasshopper.Kernel.Types.GH_Point(x.Point().Location)));
            }
            else
            {
                objRefls.ForEach(x => Points.Add(new Grasshopper.Kernel.Types.GH_Point(x.ObjectId)));
            }


            return Points;
        }

        /// <summary>
        /// Shows the existing points in a cyan preview while the user selects Rhino points, and
        /// returns the selected locations as Point3d values. When the existing data is internal and
        /// bakeRemove is true, the existing points are first added to the document as Rhino points
        /// and deleted after the selection. Referenced data is never added.
        /// </summary>
        public static System.Collections.Generic.List<Rhino.Geometry.Point3d> GetGhPoints
     (System.Collections.Generic.IEnumerable<Grasshopper.Kernel.Types.GH_Point> PointsToGetFrom,
                bool bakeRemove)
        {
            // The picks come back as plain values (below), whether or not the current data is referenced.
            var wasReferenced = CheckDataIfRef(PointsToGetFrom);

            var guidls = new System.Collections.Generic.List<Guid>();
            if (!wasReferenced && bakeRemove)
            {
                foreach (var previousPoint in PointsToGetFrom)
                {
                    var bkGuid = Rhino.RhinoDoc.ActiveDoc.Objects.AddPoint(previousPoint.Value);
                    guidls.Add(bkGuid);
                }

                Rhino.RhinoDoc.ActiveDoc.Views.Redraw();

            }


            var previewUtil = new Grasshopper.Kernel.GH_PreviewUtil();
            previewUtil.WireColour = System.Drawing.Color.Cyan;
            previewUtil.Enabled = true;
            previewUtil.Clear();
            previewUtil.Redraw();

            // Referenced points whose geometry is not loaded are loaded first, so Value holds a
            // location before it is added to the preview.
            foreach (var goo in PointsToGetFrom)
            {
                if (!goo.IsGeometryLoaded)
                {
                    goo.LoadGeometry();
                }
                previewUtil.AddPoint(goo.Value);
            }
            previewUtil.Redraw();

            // Passing false makes each selected point an internal copy, so Value is its location
            // rather than a lookup through the document.
            var Points = GetGhPoints(false)
                .Select(x => x.Value)
                .ToList();
            previewUtil.Clear();
            previewUtil.Redraw();
            previewUtil.Enabled = false;

            // Deletes exactly the temporary points added above, identified by the IDs saved at
            // that time.
            if (!wasReferenced && bakeRemove)
            {
                guidls.ForEach(x => Rhino.RhinoDoc.ActiveDoc.Objects.Delete(x, true));
            }

            return Points;
        }

        /// <summary>
        /// The curve version of GetGhPoints(bool). With isReference false, each selected object's
        /// geometry is cast to Curve and wrapped as an internal GH_Curve; with it true, each
        /// GH_Curve refers to the object by ID. A failed selection returns an empty list.
        /// </summary>
        public static System.Collections.Generic.List<Grasshopper.Kernel.Types.GH_Curve> GetGhCurves(bool isReference)
        {

            Grasshopper.Instances.DocumentEditor.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            Rhino.Commands.Result rs = Rhino.Input.RhinoGet.GetMultipleObjects("Choose multiple curves.", true,
                Rhino.DocObjects.ObjectType.Curve, out Rhino.DocObjects.ObjRef[] objRef);
            Grasshopper.Instances.DocumentEditor.WindowState = System.Windows.Forms.FormWindowState.Normal;

            var Curves = new System.Collections.Generic.List<Grasshopper.Kernel.Types.GH_Curve>();
            if (rs != Rhino.Commands.Result.Success || objRef == null) return Curves;

            var objRefls = objRef.ToList();

            if (!isReference)
            {
                objRefls.ForEach(x => Curves.Add(new Grasshopper.Kernel.Types.GH_Curve((x.Geometry() as Rhino.Geometry.Curve))));
            }
            else
            {
                objRefls.ForEach(x => Curves.Add(new Grasshopper.Kernel.Types.GH_Curve(x.ObjectId)));
            }
            return Curves;
        }

        /// <summary>
        /// The curve version of the point overload. Existing curves are shown in cyan while the
        /// user selects Rhino curves. When the existing data is internal and addRemove is true, the
        /// curves are added to the document for the duration of the selection and deleted
        /// afterwards.
        /// </summary>
        public static System.Collections.Generic.List<Rhino.Geometry.Curve> GetGhCurves
            (Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Curve> CurveStructure, bool addRemove)
        {

            var wasReferenced = CheckDataIfRef(CurveStructure);

            var guidls = new System.Collections.Generic.List<Guid>();
            if (!wasReferenced && addRemove)
            {
                foreach (var previousCurve in CurveStructure)
                {
                    var bkGuid = Rhino.RhinoDoc.ActiveDoc.Objects.AddCurve(previousCurve.Value);
                    guidls.Add(bkGuid);
                }

                Rhino.RhinoDoc.ActiveDoc.Views.Redraw();

            }

            var previewUtil = new Grasshopper.Kernel.GH_PreviewUtil(true);
            previewUtil.WireColour = System.Drawing.Color.Cyan;
            previewUtil.Enabled = true;
            previewUtil.Clear();
            previewUtil.Redraw();

            // Each referenced curve is loaded if needed, so Value is filled before it is drawn.
            foreach (var goo in CurveStructure)
            {
                if (!goo.IsGeometryLoaded)
                {
                    goo.LoadGeometry();
                }
                previewUtil.AddCurve(goo.Value);
            }
            previewUtil.Redraw();


            // The selection is taken as internal copies (false) and converted to a list of Curve
            // by Param_DataStructure.
            var Curves = Param_DataStructure.ValueListFromGeometricGooList<Rhino.Geometry.Curve, Grasshopper.Kernel.Types.GH_Curve>(GetGhCurves(false));
            previewUtil.Clear();
            previewUtil.Redraw();
            previewUtil.Enabled = false;

            // Only the temporary curves added at the start are deleted, using their saved IDs.
            if (!wasReferenced && addRemove)
            {
                guidls.ForEach(x => Rhino.RhinoDoc.ActiveDoc.Objects.Delete(x, true));
            }
            return Curves;
        }

        /// <summary>
        /// Removes stored points that the user selects: referenced points by their reference ID,
        /// internal points through a temporary baked copy. Always returns true.
        /// </summary>
        public static bool RemovePoints(ref Grasshopper.Kernel.Parameters.Param_Point pointParam)
        {
            var goos = pointParam.PersistentData.AllData(true).ToList();
            System.Collections.Generic.List<Grasshopper.Kernel.Types.GH_Point> GH_Points = new System.Collections.Generic.List<Grasshopper.Kernel.Types.GH_Point>();

            System.Collections.Generic.List<Guid> guidls = new System.Collections.Generic.List<Guid>();
            System.Collections.Generic.List<Guid> PointGuids2Remove = new System.Collections.Generic.List<Guid>();
            // Maps the ID of each temporary Rhino point to the internal point it stands for, so a
            // selected temporary point leads back to the stored item.
            System.Collections.Generic.Dictionary<Guid, Grasshopper.Kernel.Types.GH_Point> bakedPoints = new System.Collections.Generic.Dictionary<Guid, Grasshopper.Kernel.Types.GH_Point>();

            goos.ForEach(x => GH_Points.Add(x as Grasshopper.Kernel.Types.GH_Point));

            foreach (var geom in GH_Points)
            {
                if (geom.IsReferencedGeometry)
                {
                    guidls.Add(geom.ReferenceID);
                }
                else
                {
                    // Internal points are baked so the user can select them; the baked copies are
                    // deleted once picking ends.
                    if (geom.IsGeometryLoaded)
                    {
                        guidls.Add(Rhino.RhinoDoc.ActiveDoc.Objects.AddPoint(geom.Value));
                        // The key is the ID of the point that was just added, which is the last
                        // entry in guidls.
                        bakedPoints.Add(guidls.Last(), geom);
                    }
                }
            }




            Rhino.Commands.Result rs = Rhino.Input.RhinoGet.GetMultipleObjects("Choose multiple points.",
                true, Rhino.DocObjects.ObjectType.Point, out Rhino.DocObjects.ObjRef[] objRef);

            // A cancelled selection can leave objRef null. It is treated as an empty selection, so
            // nothing is removed, but the temporary points are still deleted below.
            Rhino.DocObjects.ObjRef[] pickedRefs = objRef ?? new Rhino.DocObjects.ObjRef[0];

            foreach (var pickedRef in pickedRefs)
            {
                PointGuids2Remove.Add(pickedRef.ObjectId);
            }

            // Referenced points match by reference ID, internal points by the ID of their baked copy.
            foreach (var item in GH_Points.Where(x => PointGuids2Remove.Contains(x.ReferenceID)).Concat(PointGuids2Remove.Where(bakedPoints.ContainsKey).Select(x => bakedPoints[x])).ToArray())
            {
                pointParam.PersistentData.RemoveData(item);
            }
            // Every temporary point is deleted whether or not it was selected, leaving the
            // document as it was before the prompt.
            bakedPoints.Keys.ToList().ForEach(x => Rhino.RhinoDoc.ActiveDoc.Objects.Delete(x, true));

            // When every point has been removed, ClearData resets the parameter, which then has no
            // stored data at all.
            if (pointParam.PersistentDataCount == 0)
            {
                pointParam.ClearData();
            }

            return true;


        }

        /// <summary>
        /// Replaces every stored point with an internal GH_Point holding its current location,
        /// keeping each item in its original path. Null-like items and points whose geometry cannot
        /// be loaded are dropped. For each point that is kept, the Rhino object found by its
        /// ReferenceID is recorded, and those objects are deleted from the document when
        /// deleteRhinoData is true. Always returns true.
        /// </summary>
        public static bool InternaliseAllData(ref Grasshopper.Kernel.Parameters.Param_Point pointParam, bool deleteRhinoData )
        {
            // The paths are copied into a list, so removing and re-adding branches does not alter
            // the sequence being looped over.
            var paths = pointParam.PersistentData.Paths.ToList();
            var removedData = new System.Collections.Generic.List<Rhino.DocObjects.RhinoObject>();
            for (int i = 0; i < paths.Count; i++)
            {
                var path = paths[i];

                var internalPoints = new System.Collections.Generic.List<Grasshopper.Kernel.Types.GH_Point>();

                var pntBranch = pointParam.PersistentData.get_Branch(path);

                for (int j = 0; j < pntBranch.Count; j++)
                {
                    var gPoint = pntBranch[j];

                    if (gPoint != null && !GeometricGooIsNull(gPoint))
                    {
                        if (!gPoint.IsGeometryLoaded)
                        {
                            gPoint.LoadGeometry();
                        }
                        if (gPoint.IsGeometryLoaded)
                        {
                            // This lookup runs for every loaded point, internal or referenced. Its
                            // result is what gets deleted when deleteRhinoData is set.
                            var rhpntObj = Rhino.RhinoDoc.ActiveDoc.Objects.FindId(gPoint.ReferenceID);
                            removedData.Add(rhpntObj);
                            internalPoints.Add(new Grasshopper.Kernel.Types.GH_Point(gPoint.Value));
                        }
                    }
                }

                // The branch is removed and rebuilt under the same path, so the new internal
                // points replace the old items in that path.
                pointParam.PersistentData.RemovePath(path);
                pointParam.PersistentData.AppendRange(internalPoints, path);
            }

            if (deleteRhinoData)
            {
                foreach (var rhobj in removedData)
                {
                    Rhino.RhinoDoc.ActiveDoc.Objects.Delete(rhobj, true, true);
                }
            }
            return true;
        }

        /// <summary>
        /// Turns internal points into referenced ones. Each internal point is added to the active
        /// document as a new Rhino point, and the stored item becomes a GH_Point that refers to it.
        /// Points that are already referenced are kept as they are, null-like items are dropped,
        /// and each branch is rebuilt under its own path. Always returns true.
        /// </summary>
        public static bool BakeAndRefData(ref Grasshopper.Kernel.Parameters.Param_Point pointParam)
        {
            var paths = pointParam.PersistentData.Paths;
            for (int i = 0; i < paths.Count; i++)
            {
                var path = pointParam.PersistentData.Paths[i];
                var pntsRef = new System.Collections.Generic.List<Grasshopper.Kernel.Types.GH_Point>();

                var pntBranch = pointParam.PersistentData.get_Branch(path);

                for (int j = 0; j < pntBranch.Count; j++)
                {
                    var gPoint = pntBranch[j];

                    if (gPoint != null && !GeometricGooIsNull(gPoint))
                    {
                        if (!gPoint.IsReferencedGeometry)
                        {
                            // The new GH_Point is built from the ID that AddPoint returns, so it
                            // refers to the object that was just added.
                            gPoint = new Grasshopper.Kernel.Types.GH_Point(Rhino.RhinoDoc.ActiveDoc.Objects.AddPoint(gPoint.Value));
                        }

                        pntsRef.Add(gPoint);
                    }
                }

                pointParam.PersistentData.RemovePath(path);
                pointParam.PersistentData.AppendRange(pntsRef, path);
            }
            return true;
        }

        /// <summary>
        /// Internal geometry always gives false. Referenced geometry gives true only while an
        /// object with that ID can be found in the active document.
        /// </summary>
        public static bool ReferenceGeometryExists(Grasshopper.Kernel.Types.IGH_GeometricGoo geometricGoo)
        {
            if (!geometricGoo.IsReferencedGeometry)
            {
                return false;
            }
            return Rhino.RhinoDoc.ActiveDoc.Objects.FindGeometry(geometricGoo.ReferenceID) != null;
        }

        
        /// <summary>
        /// An item counts as null only when it is invalid and also has no existing Rhino object
        /// behind it. Example: a referenced point whose Rhino object was deleted and whose geometry
        /// is invalid is null. A valid internal point, or a referenced point whose object still
        /// exists, is not null.
        /// </summary>
        public static bool GeometricGooIsNull(Grasshopper.Kernel.Types.IGH_GeometricGoo geometricGoo)
        {
            bool isValid = geometricGoo.IsValid;
            bool referenceExists = ReferenceGeometryExists(geometricGoo);
            if (isValid || referenceExists)
            {
                return false;
            }
            return true;
        }


        public static void IfPointReferencedInOtherParams(Grasshopper.Kernel.GH_Document ghdoc, System.Collections.Generic.IEnumerable<Guid> ParamPointIDs)
        {
            var points = new Grasshopper.Kernel.Parameters.Param_Point();
            foreach (var par in ghdoc.Objects.Where(x => x.ComponentGuid == points.ComponentGuid))
            {
                var param = par as Grasshopper.Kernel.Parameters.Param_Point;

                var pp =param.PersistentData.Where(x=>ParamPointIDs.Contains( x.ReferenceID ) );

                
            }
        }
    }
}
