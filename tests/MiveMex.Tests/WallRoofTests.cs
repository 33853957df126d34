/*
 * Runs scripted definitions for the wall, old-wall and roof components and checks their breps,
 * materials, warnings and previews. Some tests also call the wall and roof geometry helpers
 * directly. The shared scripts Walls, OldSections and Roof are prefixed to each test's own lines,
 * which set further inputs and place and wire model components by short id. MBreps and Breps
 * flatten a port's volatile data and cast each item, so goo of another type throws. Points and Has
 * compare brep vertices against exact coordinates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Example;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using MiveMex.Architecture;
using MiveMex.Architecture_GH;
using MiveMex.Components;
using MiveMex.GH_Custom;
using MiveMex.Geometry;
using MiveMex.Parameters;
using Rhino.Geometry;
using Xunit;

namespace MiveMex.Tests
{
    public class WallRoofTests
    {
        /// <summary>
        /// An L polyline with a corner at 4000,0 and a line from 2000,0 down to 2000,−2000, which
        /// meets the L at a T. The layers are 100 and 200 thick, Brick and Insulation, 2800 high.
        /// </summary>
        private const string Walls = "place w Wall2d Construct\n"
            + "set w.C polyline 0,0,0 4000,0,0 4000,3000,0 ; polyline 2000,0,0 2000,-2000,0\n"
            + "set w.T \"100,200\"\nset w.H 2800\nset w.M \"Brick, Insulation\"\n";
        /// <summary>
        /// Sections made from rectangles 150 and 100 wide, side by side in x, feed old wall data on
        /// two polylines. The second polyline starts on the middle of the first.
        /// </summary>
        private const string OldSections = "place p1 Material Profile Construct\nset p1.CC polygon 0,0,0 150,0,0 150,3000,0 0,3000,0\n"
            + "place s1 Material Section Construct\nwire p1.MP s1.MP\nset s1.Pl plane 0,0,0\n"
            + "place p2 Material Profile Construct\nset p2.CC polygon 150,0,0 250,0,0 250,3000,0 150,3000,0\n"
            + "place s2 Material Section Construct\nwire p2.MP s2.MP\nset s2.Pl plane 0,0,0\n"
            + "place d Wall Data from Wall Section (OLD)\nset d.W polyline 0,0,0 5000,0,0 ; polyline 2500,0,0 2500,3000,0\n"
            + "wire s1.MS d.MS\nwire s2.MS d.MS\nplace m Model Walls (OLD)\nwire d.WD m.WD\n";
        /// <summary>
        /// Segments 0 and 3 get 45 and 90 degrees, and the roof angle is 30.
        /// </summary>
        private const string Roof = "place r0 Roof Segment Data\nset r0.i 0\nset r0.A 45\nplace r3 Roof Segment Data\nset r3.i 3\nset r3.A 90\n"
            + "place roof Model Roof\nset roof.A 30\nwire r0.R roof.R\nwire r3.R roof.R\n";

        private static List<MaterialBrep> MBreps(Definition def, string port)
        {
            return def.Port(port, false).VolatileData.AllData(true).Select(g => ((GH_MaterialBrep)g).Value).ToList();
        }

        private static List<Brep> Breps(Definition def, string port)
        {
            return def.Port(port, false).VolatileData.AllData(true).Select(g => ((GH_Brep)g).Value).ToList();
        }

        private static IEnumerable<Point3d> Points(Brep brep)
        {
            return brep.Vertices.Select(v => v.Location);
        }

        /// <summary>
        /// True when any vertex lies within 1e-6 of the point x, y at z 0.
        /// </summary>
        private static bool Has(Brep brep, double x, double y)
        {
            return Points(brep).Any(p => p.DistanceTo(new Point3d(x, y, 0)) < 1e-6);
        }

        private static IList<string> Warnings(Definition def, string id)
        {
            // Reads warnings only.
            return ((GH_ActiveObject)def.Find(id)).RuntimeMessages(GH_RuntimeMessageLevel.Warning);
        }

        [Fact]
        public void WallModelJoinsTheLayersAtTheCornerAndTheTJunctionAndExtrudesThem()
        {
            Definition def = Definition.Run(Walls + "place m Wall Model\nwire w.W m.WD");

            // Both outputs list the layers wall by wall, Brick then Insulation.
            List<MaterialBrep> flat = MBreps(def, "m.2D");
            List<MaterialBrep> solid = MBreps(def, "m.3D");
            Assert.Equal(new[] { "Brick", "Insulation", "Brick", "Insulation" }, flat.Select(b => b.RhinoMaterialName));
            // the L-shaped wall's layers are mitred at its corner, the other wall stops at its outer face
            Assert.True(Has(flat[0].Brep, 3950, 50));
            Assert.True(Has(flat[1].Brep, 4150, -150));
            Assert.All(flat.Skip(2), b => Assert.Equal(-150, Points(b.Brep).Max(p => p.Y), 6));
            Assert.All(solid, b => Assert.True(b.Brep.IsSolid));
            // The last solid reaches the height 2800.
            Assert.Equal(2800, Points(solid[3].Brep).Max(p => p.Z), 6);
        }

        [Theory]
        [InlineData(-1, -300, 0)]
        [InlineData(0, -150, 150)]
        [InlineData(1, 0, 300)]
        public void WallCentreSetsWhereTheLayersLieAroundTheBaseCurve(double centre, double minY, double maxY)
        {
            Definition def = Definition.Run("place w Wall2d Construct\nset w.C line 0,0,0 4000,0,0\nset w.T \"100,200\"\n"
                + $"set w.M \"Thin\" ; \"Thick\"\nset w.Ce {centre}\nplace m Wall Model\nwire w.W m.WD");

            List<Point3d> points = MBreps(def, "m.2D").SelectMany(b => Points(b.Brep)).ToList();
            Assert.Equal(minY, points.Min(p => p.Y), 6);
            Assert.Equal(maxY, points.Max(p => p.Y), 6);
            // The thin layer keeps its 100 at every centre.
            List<double> thin = Points(MBreps(def, "m.2D").Single(b => b.RhinoMaterialName == "Thin").Brep).Select(p => p.Y).ToList();
            Assert.Equal(100, thin.Max() - thin.Min(), 6);
        }

        [Fact]
        public void ClosedBaseCurveGivesRingLayersAndNoHeightNoSolids()
        {
            // A closed rectangle with one 100 layer and one 50 layer, and no height set.
            Definition def = Definition.Run("place w Wall2d Construct\nset w.C polygon 0,0,0 3000,0,0 3000,2000,0 0,2000,0\n"
                + "set w.T \"100\" ; \"50\"\nplace m Wall Model\nwire w.W m.WD");

            List<MaterialBrep> flat = MBreps(def, "m.2D");
            Assert.Equal(2, flat.Count);
            // Each layer is a ring with an outer and an inner loop.
            Assert.All(flat, b => Assert.Equal(2, b.Brep.Loops.Count));
            // Without a height, no solids come out.
            Assert.Empty(def.Port("m.3D", false).VolatileData.AllData(true));
        }

        [Fact]
        public void UnreadableThicknessEndsInTheWarningAndNoWalls()
        {
            // One unreadable value in the thickness string gives this single warning and no walls.
            Definition def = Definition.Run(Walls.Replace("\"100,200\"", "\"100,a\""));

            Assert.Equal(new[] { "There seems to be invalid thickness values provided." }, Warnings(def, "w"));
            Assert.Empty(def.Port("w.W", false).VolatileData.AllData(true));
        }

        [Fact]
        public void Wall2dParameterWrittenAndReadGivesTheSameWalls()
        {
            Definition def = Definition.Run(Walls + "place p Wall 2D\nwire w.W p\nplace m Wall Model\nwire p m.WD");
            // Each wall is written to its own chunk and read into a new GH_Wall2d.
            var read = def.Port("p", false).VolatileData.AllData(true).Select(goo =>
            {
                var chunk = new GH_LooseChunk("Wall");
                Assert.True(((GH_Wall2d)goo).Write(chunk));
                var copy = new GH_Wall2d();
                Assert.True(copy.Read(chunk));
                return (object)copy;
            }).ToArray();

            // A second definition gets the read walls as persistent data and is expired to
            // recompute. Its solids must then match the first definition's solids vertex for
            // vertex.
            Definition loaded = Definition.Run("place p Wall 2D\nplace m Wall Model\nwire p m.WD");
            ((Param_Wall2d)loaded.Find("p")).SetPersistentData(read);
            ((GH_DocumentObject)loaded.Find("p")).ExpireSolution(true);

            List<MaterialBrep> before = MBreps(def, "m.3D"), after = MBreps(loaded, "m.3D");
            Assert.Equal(before.Select(b => b.RhinoMaterialName), after.Select(b => b.RhinoMaterialName));
            Assert.Equal(before.Select(b => Points(b.Brep).ToList()), after.Select(b => Points(b.Brep).ToList()));
        }

        [Fact]
        public void WallEndsMeetingAtAPointWithAnotherEndOnTheSameXPlusYLineAreJoined()
        {
            // The lines meet at the origin, and the second line's far end 700, −700 also has x + y
            // = 0.
            Definition def = Definition.Run("place w Wall2d Construct\nset w.C line 0,0,0 1000,0,0 ; line 700,-700,0 0,0,0\n"
                + "set w.T \"200\"\nplace m Wall Model\nwire w.W m.WD");

            List<MaterialBrep> flat = MBreps(def, "m.2D");
            Assert.Equal(2, flat.Count);
            Assert.All(flat, b => Assert.True(Has(b.Brep, 0, 0)));
        }

        [Fact]
        public void TwoWallsEndingOnAWallWithTheFirstInsideTheSecondAreBothJoined()
        {
            // Three walls 200 thick: a long one on the x axis, and two ending on it at x 5000 and
            // 5050.
            Definition def = Definition.Run("place w Wall2d Construct\nset w.C line 0,0,0 10000,0,0 ; line 3000,3000,0 5000,0,0 ; line 5000,3000,0 5050,0,0\n"
                + "set w.T \"200\"\nplace m Wall Model\nwire w.W m.WD");

            List<MaterialBrep> flat = MBreps(def, "m.2D");
            Assert.Equal(3, flat.Count);
            // the slanted wall stops at the other one's face, which runs on down to the cut wall
            Assert.True(Points(flat[1].Brep).All(p => p.X < 4950));
            // The long wall's face lies at y 100, half its thickness.
            Assert.Equal(100, Points(flat[2].Brep).Min(p => p.Y), 6);
        }

        [Fact]
        public void AWallWithALayerThatCannotBeOffsetIsNotMade()
        {
            // Layers 40 and 20 with centre 1 on a U whose legs are 100 apart. The construct gives
            // no wall.
            Definition def = Definition.Run("place w Wall2d Construct\nset w.C polyline 0,0,0 1000,0,0 1000,100,0 0,100,0\n"
                + "set w.T \"40,20\"\nset w.M \"A, B\"\nset w.Ce 1");

            Assert.Empty(def.Port("w.W", false).VolatileData.AllData(true));
        }

        [Fact]
        public void AnArcShorterThanTheSegmentLengthGivesAWallOnItsChord()
        {
            // An arc from 0,0 through 10,5 to 20,0, with a wall 2 thick.
            Definition def = Definition.Run("place w Wall2d Construct\nset w.C arc 0,0,0 10,5,0 20,0,0\nset w.T \"2\"\nplace m Wall Model\nwire w.W m.WD");

            // A vertex lies one half-thickness below the arc's end at 20,0.
            Assert.True(Has(MBreps(def, "m.2D").Single().Brep, 20, -1));
        }

        [Theory]
        [InlineData(0.00001, "en-US")]
        [InlineData(1, "en-US")]
        [InlineData(0.001, "de-DE")]
        public void WallsAreMadeAtAnyDocumentToleranceAndCulture(double tolerance, string culture)
        {
            Definition def = Definition.Run(Walls + "place m Wall Model\nwire w.W m.WD");
            // The culture is restored in finally for later tests. de-DE writes decimals with a
            // comma, the same sign that separates the thickness values here.
            var before = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(culture);
                Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance = tolerance;
                ((GH_DocumentObject)def.Find("w")).ExpireSolution(true);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = before;
            }

            // Two walls of two layers give four layers.
            Assert.Equal(4, MBreps(def, "m.2D").Count);
        }

        [Fact]
        public void MovingAWallMovesItsBoundingBox()
        {
            Definition def = Definition.Run(Walls);
            var wall = (GH_Wall2d)def.Port("w.W", false).VolatileData.AllData(true).First();

            var moved = (GH_Wall2d)wall.Transform(Transform.Translation(0, 0, 1000));
            // The box moves up 1000 and keeps its X extent.
            Assert.Equal(1000, moved.Boundingbox.Min.Z, 6);
            Assert.Equal(wall.Boundingbox.Max.X, moved.Boundingbox.Max.X, 6);
        }

        [Fact]
        public void AWallDrawsItsEdgesWithoutShadingAndIsMeshedAgainAfterItsMeshesAreDestroyed()
        {
            Definition def = Definition.Run(Walls + "place p Wall 2D\nwire w.W p");
            List<Wall2d> walls = def.Port("p", false).VolatileData.AllData(true).Select(g => ((GH_Wall2d)g).Value).ToList();
            // as Wall Model does to the walls it is given
            Wall2dSolver.SolveIntersections(walls, new Utils.Tol(0.001, 1));
            // Edges are drawn as wires.
            Assert.NotEmpty(Outputs.WireframeWires(def, "p"));

            // Destroyed meshes are built again when they are asked for.
            walls[0].DestroyPreviewMeshes();
            Assert.All(walls[0].GetPreviewMeshes(), m => Assert.True(m.IsValid));
        }

        [Theory]
        [InlineData(-1, 0, -1, 0)]
        [InlineData(0, 1, 0, 1)]
        [InlineData(0, -1, 0, -1)]
        [InlineData(-1, -1, -0.7071067811865476, -0.7071067811865476)]
        public void AngularDirectionGivesBackItsOwnVector(double x, double y, double ux, double uy)
        {
            Vector3d vector = AngularDirection2d.VectorFromAngularDirection2d(new AngularDirection2d(new Vector3d(x, y, 0)));

            Assert.Equal(ux, vector.X, 9);
            Assert.Equal(uy, vector.Y, 9);
        }

        [Fact]
        public void PolySegmentIntersectionTellsOnWhichCuttingSegmentItHits()
        {
            // The cutting poly runs along x to 10,0 and then up to 10,10. The connecting line at y
            // 5, from x 5 to 15, crosses its second segment at 10, 5.
            var cutting = new PolySegment(new List<LineSegment> { new LineSegment(new Point3d(0, 0, 0), new Point3d(10, 0, 0)),
                new LineSegment(new Point3d(10, 0, 0), new Point3d(10, 10, 0)) });
            var connecting = new PolySegment(new LineSegment(new Point3d(5, 5, 0), new Point3d(15, 5, 0)));

            Assert.True(PolySegment.IntersectPolyCurves(connecting, cutting, false, out ConnectionArgs connectingArgs, out ConnectionArgs cuttingArgs));
            Assert.Equal(new Point3d(10, 5, 0), cutting.PointAtConnection(cuttingArgs, true));
            Assert.Equal(new Point3d(10, 5, 0), connecting.PointAtConnection(connectingArgs, false));
        }

        [Fact]
        public void PolySegmentTrimmedAtItsOtherEndKeepsJustThatEnd()
        {
            var line = new PolySegment(new LineSegment(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
            // The duplicate calls return trimmed copies. PerformConnection changes the line
            // itself, as its start moving to 10, 0 shows, so it is called only after the copies
            // are checked.
            Assert.Equal(new Point3d(0, 0, 0), line.PerformConnectionOnDuplicate(new ConnectionArgs(0, true, 0), false).PointAtEnd);
            Assert.Equal(new Point3d(10, 0, 0), line.PerformConnectionOnDuplicate(new ConnectionArgs(1, true, 0), new ConnectionArgs(1, true, 0)).PointAtStart);

            Assert.True(line.PerformConnection(new ConnectionArgs(1, true, 0), true));
            Assert.Equal(new Point3d(10, 0, 0), line.PointAtStart);
        }

        [Fact]
        public void LoggerMessagesStayTheSameWhenReadTwice()
        {
            var logger = new Logger();
            logger.AddLog(LogType.Warning, 0, "a");
            logger.GetMessages();

            // Reading the messages once does not remove them, and the second read still gives an
            // empty entry and then a.
            Assert.Equal(new[] { "", "a" }, logger.GetMessages());
        }

        [Fact]
        public void OldWallToolsSplitTheWallsAndJoinTheTJunction()
        {
            // The same L and T polylines as Walls, 200 thick and 2800 high, all Brick.
            Definition def = Definition.Run("place d Wall Data from Dimensions (OLD)\n"
                + "set d.W polyline 0,0,0 4000,0,0 4000,3000,0 ; polyline 2000,0,0 2000,-2000,0\nset d.H 2800\nset d.T 200\nset d.M \"Brick\"\n"
                + "place m Model Walls (OLD)\nwire d.WD m.WD");

            List<MaterialBrep> walls = MBreps(def, "m.MB");
            // The two polylines come out as four walls.
            Assert.Equal(4, walls.Count);
            Assert.All(walls, b => Assert.Equal("Brick", b.RhinoMaterialName));
            // the wall split at the T meets at x = 2000; the T wall ends in a point under the other's face
            Assert.Equal(2000, Points(walls[0].Brep).Max(p => p.X), 6);
            Assert.Equal(-200 / 3.0, Points(walls[3].Brep).Max(p => p.Y), 6);
            Assert.True(Has(walls[2].Brep, 4100, -100));
        }

        [Fact]
        public void OldWallsCrossingEachOtherAreSplitIntoFourJoinedPieces()
        {
            // Two lines crossing at 2000, 0.
            Definition def = Definition.Run("place d Wall Data from Dimensions (OLD)\nset d.W line 0,0,0 4000,0,0 ; line 2000,-2000,0 2000,2000,0\n"
                + "set d.H 2800\nset d.T 200\nplace m Model Walls (OLD)\nwire d.WD m.WD");

            List<MaterialBrep> walls = MBreps(def, "m.MB");
            Assert.Equal(4, walls.Count);
            // Every piece has a vertex at the crossing.
            Assert.All(walls, b => Assert.True(Has(b.Brep, 2000, 0)));
        }

        [Fact]
        public void OldSectionsOffTheirPlaneAtAThreeWallJointGiveProblemIntersections()
        {
            // With a plane at the origin, the old model gives one warning, no walls, and four
            // problem intersections in branch {0}.
            Definition def = Definition.Run(OldSections + "set d.Pl plane 0,0,0");

            Assert.Single(Warnings(def, "m"));
            Assert.Empty(def.Port("m.MB", false).VolatileData.AllData(true));
            Assert.Equal(4, def.Port("m.P!", false).VolatileData.get_Branch(new Grasshopper.Kernel.Data.GH_Path(0)).Count);
        }

        [Fact]
        public void OldSectionsWithoutAPlaneEndInTheWarning()
        {
            Definition def = Definition.Run(OldSections);

            // Two sections without a plane give this warning and no wall data.
            Assert.Equal(new[] { "You need to plug in a plane if there are more than 1 Material Section object." }, Warnings(def, "d"));
            Assert.Empty(def.Port("d.WD", false).VolatileData.AllData(true));
        }

        [Fact]
        public void OldWallJointsCutFromBelowTheWallsByTheirScale()
        {
            Definition def = Definition.Run("place d Wall Data from Dimensions (OLD)\nset d.W line 0,0,0 4000,0,0 ; line 4000,0,0 4000,3000,0\n"
                + "set d.H 2800\nset d.T 200");
            // WallsFromWallData is called directly with 10 and tolerance 0.001 on the two walls
            // that meet at 4000, 0.
            List<Wall_old> walls = def.Port("d.WD", false).VolatileData.AllData(true).SelectMany(g => ((GH_WallData)g).Value.WallsFromWallData(10, 0.001)).ToList();

            // The corner joint takes the first wall's end and the second wall's start.
            var joint = new Wall_old.Intersection(new Point3d(4000, 0, 0), walls[0], walls[1], Wall_old.IntersectionType.End, Wall_old.IntersectionType.Start, 10, 0.001);
            joint.SolveIntersections();
            Assert.Equal(2, joint.Curves.Count);
            // Both joint curves start at z −100, below the walls' base.
            Assert.All(joint.Curves, c => Assert.Equal(-100, c.PointAtStart.Z, 9));
        }

        [Fact]
        public void RoofTakesTheSegmentAnglesByTheIndicesItShows()
        {
            // Show Indices is turned on through the menu, and then the preview is drawn.
            Definition def = Definition.Run(Roof + "set roof.C polygon 0,0,0 8000,0,0 8000,4000,0 4000,4000,0 4000,8000,0 0,8000,0\n"
                + "menu roof Show Indices\npreview");

            List<Brep> faces = Breps(def, "roof.B");
            Assert.Equal(6, faces.Count);
            // segment 0 is the edge x = 0 at 45 degrees; segment 3 the edge y = 4000 from x 4000 to 8000, a gable
            Assert.All(Points(faces[0]), p => Assert.Equal(p.X, p.Z, 6));
            Assert.All(Points(faces[3]), p => Assert.Equal(4000, p.Y, 6));
            // The highest point of face 5 equals 4000 · tan 30°, with 30 the roof angle set in
            // Roof.
            Assert.Equal(4000 * System.Math.Tan(System.Math.PI / 6), Points(faces[5]).Max(p => p.Z), 6);
            // One index label per edge of the six-sided outline.
            Assert.Equal(6, def.Previews.SelectMany(d => d.Drawn).Count(c => c.Method == "Draw2dText"));
        }

        [Theory]
        [InlineData("set roof.C polyline 0,0,0 10000,0,0 10000,6000,0", 0, "Curve is not closed!")]
        [InlineData("set roof.C polygon 0,0,0 10000,0,0 10000,6000,0 0,6000,0\nset r0.A 0", 3, null)]
        public void RoofNeedsAClosedCurveAndLeavesOutSegmentsAtZeroDegrees(string curve, int count, string warning)
        {
            Definition def = Definition.Run(Roof + curve);

            Assert.Equal(count, Breps(def, "roof.B").Count);
            Assert.Equal(warning == null ? new string[0] : new[] { warning }, Warnings(def, "roof"));
        }

        [Fact]
        public void RoofHelpersKeepAnOpenCurveAndReverseADirectionUpsideDown()
        {
            // FixCurve keeps the open polyline's start and end.
            Curve open = Utils_Curve.FixCurve(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0), new Point3d(20, 10, 0) }), 0.001);
            Assert.Equal(new Point3d(0, 0, 0), open.PointAtStart);
            Assert.Equal(new Point3d(20, 10, 0), open.PointAtEnd);

            // Reversing (1, 0, 1) makes it parallel to (−1, 0, −1).
            var direction = new AngularDirection(new Vector3d(1, 0, 1));
            direction.Reverse();
            Assert.True(direction.AreParallel(new AngularDirection(new Vector3d(-1, 0, -1)), 1e-9));
        }

        [Fact]
        public void SplitBooleanWithASplitterThatDoesNotSplitGivesNothingToJoin()
        {
            // The block spans 0 to 10 on every axis. The panel stands in the plane x = 5, from y
            // −5 to 5 and z 4 to 6, so it crosses only part of the block.
            Brep block = new Box(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10), new Interval(0, 10)).ToBrep();
            Brep panel = new PlaneSurface(new Plane(new Point3d(5, 0, 0), Vector3d.YAxis, Vector3d.ZAxis), new Interval(-5, 5), new Interval(4, 6)).ToBrep();

            // With a single brep as cutter the result is empty, while the array overloads give two
            // pieces.
            Assert.Empty(Utils_Brep.Split_Boolean(panel, block, 0.001));
            Assert.Equal(2, Utils_Brep.Split_Boolean(panel, new[] { block }, 0.001).Length);
            Assert.Equal(2, Utils_Brep.Split_Boolean(new[] { panel }, new[] { block }, 0.001).Length);
            Assert.NotNull(Utils_Brep.Split_Boolean_GetOneBrep(panel, new[] { block }, new Point3d(5, -5, 5), 0.001));
            // Cutting the block by the panel gives back the same block object.
            Assert.Same(block, Utils_Brep.Split_Boolean_GetOneBrep(block, new[] { panel }, Point3d.Origin, 0.001));
        }

        [Fact]
        public void RoofKeepsItsIndexDisplayWhenWrittenAndRead()
        {
            Definition def = Definition.Run(Roof + "set roof.C polygon 0,0,0 10000,0,0 10000,6000,0 0,6000,0\nmenu roof Show Indices");
            var chunk = new GH_LooseChunk("Roof");
            // Writes the roof with its index display on, then reads it into a new component and
            // checks that the menu item is still checked.
            Assert.True(((Comp_Roof)def.Find("roof")).Write(chunk));

            var roof = new Comp_Roof();
            Assert.True(roof.Read(chunk));
            var menu = new ToolStripDropDown();
            roof.AppendMenuItems(menu);
            Assert.True(menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Show Indices").Checked);
        }
    }
}
