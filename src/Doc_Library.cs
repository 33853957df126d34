/*
 * Groups one document's linetypes and material profiles, sections and objects under a document
 * Guid that starts as Guid.Empty.
 */
using MiveMex.Architecture;
using MiveMex.GH_Custom;
using Grasshopper;
using System;
using System.Collections.Generic;

namespace MiveMex;

public class Doc_Library
{
    
    public Guid DocID = Guid.Empty;
    // Linetypes
    public List<GH_Linetype> Linetypes = new List<GH_Linetype>();
    // Materials
    public List<MaterialProfile> MaterialProfiles = new List<MaterialProfile>();
    public List<MaterialSection> MaterialSections = new List<MaterialSection>();
    public List<MaterialObject> MaterialObjects = new List<MaterialObject>();
    /// <summary>
    /// Static, so this Guid-to-Guid map is shared by every instance rather than held per document.
    /// </summary>
    public static Dictionary<Guid, Guid> GHDocument_PreviewComponent = new Dictionary<Guid, Guid>();
}
