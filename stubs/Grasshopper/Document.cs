// Stand-in for Grasshopper's document (GH_Document): the objects on the canvas, solved in dependency order.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// The objects on the canvas. A solution solves every expired object, sources first, and goes
    /// on while objects expire during it.
    /// </summary>
    public class GH_Document
    {
        private readonly List<IGH_DocumentObject> _objects = new List<IGH_DocumentObject>();
        private bool _solving;

        public static Color DefaultPreviewColour => Color.FromArgb(150, 150, 0, 0);
        public static Color DefaultSelectedPreviewColour => Color.FromArgb(150, 0, 150, 0);

        public Guid DocumentID { get; } = Guid.NewGuid();
        public IList<IGH_DocumentObject> Objects => _objects;
        public Color PreviewColour { get; set; } = DefaultPreviewColour;
        public Color PreviewColourSelected { get; set; } = DefaultSelectedPreviewColour;

        public bool AddObject(IGH_DocumentObject obj, bool update)
        {
            return AddObject(obj, update, _objects.Count);
        }

        /// <summary>Inserts the object at the index (at the end when past it); with update the document solves.</summary>
        public bool AddObject(IGH_DocumentObject obj, bool update, int index)
        {
            var added = (GH_DocumentObject)obj;
            if (_objects.Contains(obj))
                return false;
            _objects.Insert(Math.Min(Math.Max(index, 0), _objects.Count), obj);
            added.Document = this;
            added.AddedToDocument(this);
            added.ExpireSolution(update);
            return true;
        }

        /// <summary>Solves every expired object (all of them when asked), sources first.</summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (expireAllObjects)
                _objects.ForEach(o => ((GH_DocumentObject)o).Expired = true);
            if (_solving)
                return;
            _solving = true;
            try
            {
                while (_objects.Any(o => ((GH_DocumentObject)o).Expired))
                {
                    foreach (GH_DocumentObject obj in _objects.ToList())
                        obj.Solve();
                }
            }
            finally
            {
                _solving = false;
            }
        }

        /// <summary>Forgets the geometry loaded from referenced Rhino objects, so the next solution reads it again.</summary>
        public void ClearReferenceTable()
        {
            foreach (IParam param in _objects.OfType<IGH_Param>().Concat(_objects.OfType<IGH_Component>().SelectMany(c => c.Params.Input)))
                param.ClearReferences();
        }
    }
}
