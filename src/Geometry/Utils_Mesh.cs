/*
 * Meshes breps with Rhino's mesher, using the default meshing parameters when none are given, and
 * disposes meshes once callers are done with them.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;


namespace MiveMex.Geometry
{
    public static class Utils_Mesh
    {
        public static Mesh MeshFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            if (meshingParameters == null)
                meshingParameters = Rhino.Geometry.MeshingParameters.Default;

            var meshingEnumerable = Mesh.CreateFromBrep(brep, meshingParameters);
            var mesh = new Mesh();
            if (meshingEnumerable == null)
                return null;
            // A single result is returned as it is. Several results are appended into one new
            // mesh, and an empty result yields an empty mesh rather than null.
            if (meshingEnumerable.Count() == 1)
            {
                return meshingEnumerable.ElementAt(0);
            }
            else
            {
                meshingEnumerable.ToList().ForEach(x => mesh.Append(x));
            }

            return mesh;
        }

        /// <summary>
        /// The output array matches Breps index for index. Each successful entry is a new mesh
        /// holding all the pieces of its brep appended together.
        /// </summary>
        public static Mesh[] MeshFromBrep(List<Brep> Breps, MeshingParameters meshingParameters)
        {
            if (meshingParameters == null)
                meshingParameters = Rhino.Geometry.MeshingParameters.Default;

            var output = new Mesh[Breps.Count];

            for (int i = 0; i < Breps.Count; i++)
            {
                // A brep that fails to mesh leaves null in its place, as the single overload returns.
                var meshingEnumerable = Mesh.CreateFromBrep(Breps[i], meshingParameters)?.ToArray();
                if (meshingEnumerable == null)
                    continue;
                var mesh = new Mesh();
                mesh.Append(meshingEnumerable);
                output[i] = mesh;
            }


            return output;
        }
        public static void DestroyMesh(Mesh mesh)
        {
            if (mesh != null)
            {
                mesh.Dispose();
                mesh = null;
            }
        }
        /// <summary>
        /// Disposes each element and clears its slot in the caller's array, so later reads find
        /// null instead of a disposed mesh.
        /// </summary>
        public static void DestroyMesh(Mesh[] meshes)
        {
            if (meshes != null)
            {
                for (int i = 0; i < meshes.Length; i++)
                {
                    if (meshes[i] != null)
                        meshes[i].Dispose();
                    meshes[i] = null;
                }
                meshes = null;
            }
        }
    }

}
