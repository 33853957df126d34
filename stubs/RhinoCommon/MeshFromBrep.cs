// Stands in for RhinoCommon's Mesh.CreateFromBrep, which Rhino3dm lacks: planar faces triangulated.
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// Mesh members of RhinoCommon that Rhino3dm lacks.
    /// </summary>
    public static class MeshKernel
    {
        extension(Mesh)
        {
            /// <summary>
            /// One mesh per brep face, triangulating its planar parts; null when a face is curved.
            /// </summary>
            public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
            {
                return BrepPoly.From(brep, BrepPoly.Tol, true)?.GroupBy(f => f.Src).Select(g =>
                {
                    var m = new Mesh();
                    foreach (Point3d[] t in g.SelectMany(f => BrepPoly.Triangles(f, BrepPoly.Tol)))
                    {
                        int i = m.Vertices.Count;
                        m.Vertices.AddVertices(t);
                        m.Faces.AddFace(i, i + 1, i + 2);
                    }
                    m.Vertices.CombineIdentical(true, true);
                    m.Normals.ComputeNormals();
                    m.Compact();
                    return m;
                }).ToArray();
            }
        }
    }
}
