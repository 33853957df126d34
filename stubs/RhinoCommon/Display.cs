// Stand-in for Rhino's display (Rhino.Display): there is no screen, so the pipeline records what it is asked to draw.
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    /// <summary>How a point is drawn.</summary>
    public enum PointStyle
    {
        Simple,
        X
    }

    /// <summary>Depth buffer mode of a preview.</summary>
    public enum DepthMode
    {
        Neutral,
        AlwaysInFront,
        AlwaysInBack
    }

    /// <summary>Depth bias mode of a preview.</summary>
    public enum ZBiasMode
    {
        Neutral,
        TowardsCamera,
        AwayFromCamera
    }

    /// <summary>The viewport a preview is drawn in.</summary>
    public class RhinoViewport
    {
    }

    /// <summary>Colours and transparency of shaded previews.</summary>
    public class DisplayMaterial
    {
        public DisplayMaterial(Color diffuse, double transparency)
        {
            Diffuse = BackDiffuse = diffuse;
            Transparency = BackTransparency = transparency;
            Emission = BackEmission = Color.Black;
            Specular = BackSpecular = Color.White;
        }

        public Color Diffuse { get; }
        public Color Emission { get; }
        public Color Specular { get; }
        public double Shine { get; }
        public double Transparency { get; set; }
        public Color BackDiffuse { get; set; }
        public Color BackEmission { get; set; }
        public Color BackSpecular { get; set; }
        public double BackShine { get; set; }
        public double BackTransparency { get; set; }
        public bool IsTwoSided { get; set; }
    }

    /// <summary>One recorded draw call: what was drawn, with its colour and thickness (or size).</summary>
    public class DrawCall
    {
        public string Method;
        public object Item;
        public Color Color;
        public double Thickness;

        public override string ToString()
        {
            return $"{Method} {Item} {Color.Name} {Thickness}";
        }
    }

    /// <summary>A display pipeline that records every draw call it receives.</summary>
    public class DisplayPipeline
    {
        public List<DrawCall> Drawn { get; } = new List<DrawCall>();
        public bool SupportsShading { get; set; } = true;
        public float DpiScale { get; set; } = 1f;

        private void Record(string method, object item, Color color, double thickness)
        {
            Drawn.Add(new DrawCall { Method = method, Item = item, Color = color, Thickness = thickness });
        }

        public void DrawCurve(Curve curve, Color color)
        {
            Record(nameof(DrawCurve), curve, color, 1);
        }

        public void DrawCurve(Curve curve, Color color, int thickness)
        {
            Record(nameof(DrawCurve), curve, color, thickness);
        }

        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material)
        {
            Record(nameof(DrawMeshShaded), mesh, material.Diffuse, 0);
        }

        public void DrawBrepWires(Brep brep, Color color, int wireDensity)
        {
            Record(nameof(DrawBrepWires), brep, color, 1);
        }

        public void DrawDirectionArrow(Point3d location, Vector3d direction, Color color)
        {
            Record(nameof(DrawDirectionArrow), new Line(location, direction), color, 1);
        }

        public void DrawPoint(Point3d point, PointStyle style, float radius, Color color)
        {
            Record(nameof(DrawPoint), point, color, radius);
        }

        public void Draw2dText(string text, Color color, Point3d worldPosition, bool middleJustified, int height)
        {
            Record(nameof(Draw2dText), text, color, height);
        }
    }
}
