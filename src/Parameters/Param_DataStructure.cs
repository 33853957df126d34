/*
 * Converts between Grasshopper data structures and plain values. It unwraps goo from structures
 * into lists and trees of raw values, and wraps ints and paths back into structures. It also
 * locates selected points or curves inside a data tree. Each match is recorded as a source branch
 * path plus item index in two parallel trees that share branch numbers. The locate methods call
 * RemoveDuplicatePathAndIndices last, so each (path, index) pair appears on only one branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using GH_IO.Serialization;

namespace MiveMex.Parameters
{
    public static class Param_DataStructure
    {
        /// <summary>
        /// Chunk name under which Param_MaterialBrep writes and reads its data mapping setting.
        /// </summary>
        public const string DataMappingKey = "data_mapping";
        public const string NegativeBrepPreviewKey = "negative_brep";
        public const string DirectionBrepPreviewKey = "direction_brep";

        /// <summary>
        /// Flattens every branch into one list in structure order. AllData(true) skips null
        /// entries, and items that are not GH_Goo&lt;T&gt; are silently dropped.
        /// </summary>
        public static List<T> ValueListFromStructure<T>(IGH_Structure IGHStructure)
        {
            var ValueList = new List<T>();

            var geometricGooList = IGHStructure.AllData(true);
            foreach(IGH_Goo g in geometricGooList)
            {
                if (g is GH_Goo<T> data)
                {
                    ValueList.Add(data.Value);
                }
            }
              
            return ValueList;
        }

        /// <summary>
        /// Unwraps each goo's Value in list order, giving a result of the same length as the input.
        /// </summary>
        public static List<T> ValueListFromGeometricGooList<T,K>(List<K> GeometricGooList) where K : GH_GeometricGoo<T>
        {
            var ValueList = new List<T>();

            GeometricGooList.ForEach(x => ValueList.Add(x.Value));
            return ValueList;
        }

        /// <summary>
        /// Keeps the branch layout, so each value lands on the same path it came from.
        /// </summary>
        public static DataTree<T> DataTreeFromStructure<T>(IGH_Structure DataStructure)
        {
            var dataTree = new DataTree<T>();

            foreach(var path in DataStructure.Paths)
            {
                foreach(var data in DataStructure.get_Branch(path))
                {
                    // A hard cast, so an item that is not GH_Goo<T> throws here instead of being
                    // skipped as in ValueListFromStructure.
                    var dataObj = (GH_Goo<T>)data;
                    dataTree.Add(dataObj.Value, path);
                }
            }

            return dataTree;
        }

        /// <summary>
        /// Wraps each int in GH_Integer under its original path, reversing DataTreeFromStructure
        /// for integer trees.
        /// </summary>
        public static GH_Structure<GH_Integer> StructureFromDataTree(DataTree<int> IntegerTree)
        {
            var ghStructure = new GH_Structure<GH_Integer>();
            foreach(var path in IntegerTree.Paths)
            {
                foreach(var item in IntegerTree.Branch(path))
                {
                    var ghInt = new GH_Integer(item);
                    ghStructure.Append(ghInt, path);
                }
            }

            return ghStructure;
        }

        public static DataTree<Point3d> PointTreeFromStructure(GH_Structure<GH_Point> PointStructure)
        {
            var pointTree = new DataTree<Point3d>();

            foreach (var path in PointStructure.Paths)
            {
                foreach (var point in PointStructure.get_Branch(path))
                {
                    pointTree.Add(point.Value,path);
                }
            }

            return pointTree;
        }

        /// <summary>
        /// Flattens all branches into one list of points.
        /// </summary>
        public static List<Point3d> PointListFromStructure(GH_Structure<GH_Point> GhStructure)
        {
            var pointList = new List<Point3d>();

            foreach(var ghPoint in GhStructure)
            {
                // The type test also skips null entries in the structure.
                if (ghPoint is GH_Point point)
                {
                    pointList.Add(point.Value);
                }
            }
           
            return pointList;
        }

        /// <summary>
        /// Each GH_Path stored as an item is wrapped in GH_StructurePath and kept on the branch it
        /// was stored in.
        /// </summary>
        public static GH_Structure<GH_StructurePath> PathTreeToStructurePath(DataTree<GH_Path> PathTree)
        {
            var structurePath = new GH_Structure<GH_StructurePath>();

            foreach (var path in PathTree.Paths)
            {
                foreach(var treePath in PathTree.Branch(path))
                {
                    structurePath.Append(new GH_StructurePath(treePath), path);
                }
            }

            return structurePath;
        }

        /// <summary>
        /// For each selected point, records the branch path and index of every exact match in
        /// PointDataTree. Each hit gets its own new branch numbered after the highest existing
        /// branch, so new entries sit after existing ones; two selected points {1}, {2} appended to
        /// a tree with branches {0} to {2} land on {3} and {4}.
        /// </summary>
        public static void GetPointPaths(ref DataTree<GH_Path> PointPathTree, ref DataTree<int> PointIndiceTree,
            IEnumerable<Point3d> SelectedPoints, DataTree<Point3d> PointDataTree)
        {
            // The next free branch number is one past the highest first path element in
            // PointIndiceTree, or 0 when it is empty.
            var counter = PointIndiceTree.Paths.Select(x => x[0] + 1).DefaultIfEmpty(0).Max();
            foreach (var point in SelectedPoints)
            {
                foreach (var path in PointDataTree.Paths)
                {                  
                    // IndexOf uses Point3d equality, so only exact coordinate matches count, and
                    // only the first occurrence in each branch is found.
                    var searchIndex = PointDataTree.Branch(path).IndexOf(point);
                    if (searchIndex != -1)
                    {                      
                        GH_Path newLocationPath = new GH_Path(counter);
                        counter++;

                        PointPathTree.Add(path, newLocationPath);
                        PointIndiceTree.Add(searchIndex, newLocationPath);
                    }
                }
            }

            RemoveDuplicatePathAndIndices(ref PointPathTree, ref PointIndiceTree);
        }

        /// <summary>
        /// Works like GetPointPaths, but a curve matches when GeometryBase.GeometryEquals reports
        /// it equal. All matches in a branch are collected, so one selected curve can add several
        /// entries per branch.
        /// </summary>
        public static void GetCurvePaths(ref DataTree<GH_Path> CurvePaths, ref DataTree<int> CurveIndices,
            IEnumerable<Curve> SelectedCurves, DataTree<Curve> CurveDataTree)
        {
            // Here the next branch number is taken from the path tree CurvePaths, not from the
            // index tree.
            var counter = CurvePaths.Paths.Select(x => x[0] + 1).DefaultIfEmpty(0).Max();
            foreach (var curve in SelectedCurves)
            {
                foreach(var path in CurveDataTree.Paths)
                {
                    var searchCurves = CurveDataTree.Branch(path).Where(x => GeometryBase.GeometryEquals(curve, x)).ToList();
                    if(searchCurves.Any())
                    {
                        foreach(var searchCurve in searchCurves)
                        {
                            var searchIndex = CurveDataTree.Branch(path).IndexOf(searchCurve);
                            if(searchIndex != -1)
                            {                             
                                GH_Path newLocationPath = new GH_Path(counter);
                                counter++;

                                CurvePaths.Add(path, newLocationPath);
                                CurveIndices.Add(searchIndex, newLocationPath);
                            }
                        }
                    }
                }
            }

            // Repeated or duplicate selections can record the same (path, index) pair on several
            // branches, so those are pruned here.
            RemoveDuplicatePathAndIndices(ref CurvePaths, ref CurveIndices);
        }

        /// <summary>
        /// Both trees must share branch numbers and hold their entry at item 0 of each branch. For
        /// each (stored path, index) pair the first branch in path order is kept, and the later
        /// ones are removed from both trees. Branch numbers are not renumbered, so gaps can remain.
        /// </summary>
        public static void RemoveDuplicatePathAndIndices(ref DataTree<GH_Path> PathTree, ref DataTree<int> IndicesTree)
        {
            List<Tuple<GH_Path, GH_Path, int>> locationTupleList = new List<Tuple<GH_Path, GH_Path, int>>();
            foreach (var path in PathTree.Paths)
            {
                // Each tuple pairs the branch with the stored path and index it holds.
                locationTupleList.Add(new Tuple<GH_Path, GH_Path, int>(path,
                    PathTree[path, 0], IndicesTree[path, 0]));
            }
            for (var i = 0; i < locationTupleList.Count; i++)
            {
                var locationTuple = locationTupleList[i];

                // The current tuple is always at position 0, because removing it and decrementing
                // i brings i back to 0. The loop therefore ends only when the list is empty.
                locationTupleList.RemoveAt(i);
                i--;
                // Example: branches {3} and {5} both hold path {0} with index 2. Processing {3}
                // finds {5}, which is deleted from both trees and from the list.
                var searchList = locationTupleList.Where(x => x.Item2 == locationTuple.Item2 && x.Item3 == locationTuple.Item3).ToList();
                foreach (var search in searchList)
                {
                    PathTree.RemovePath(search.Item1);
                    IndicesTree.RemovePath(search.Item1);
                    locationTupleList.Remove(search);
                }
            }
        }
    }
}
