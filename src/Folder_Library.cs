using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters.Hints;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace MiveMex;

public class Folder_Library
{
    /// <summary>
    /// Throws when this class is first used if Grasshopper has no user object folder.
    /// </summary>
    public static readonly string MainLibraryPath = Path.Combine(Folders.UserObjectFolders[0], GH_Custom.Serialization.Keys._MainLibraryName);


    // Get path from the first component input. 
    public static bool Add_Check_Update_ValueList(IGH_Param param, string directory, bool ifFiles, string name, string nickName, float offsetY)
    {
        List<string> fileList = new List<string>();
        if (ifFiles)
            fileList = Directory.GetFiles(directory)
            .Select(subPath => Path.GetFileNameWithoutExtension(subPath))
            .Prepend("None")
            .ToList();
        else
            fileList = Directory.GetDirectories(directory)
            .Select(subPath => Path.GetFileName(subPath))
            .Prepend("None")
            .ToList();

        // Creates a value list only when the parameter has no source; otherwise it tries to
        // refresh the one it has.
        if (!param.Sources.Any())
        {
            AddValueList(param, fileList, name, nickName, offsetY);
            return true;
        }
        else
        {
            return CheckUpdateValueList(param, fileList, offsetY);
        }
    }


    private static void AddValueList(IGH_Param param, List<string> StringList, string valueName, string valueNickName, float offsetY)
    {
        GH_ValueList InputValueList = new GH_ValueList();
        InputValueList.Name = valueName;
        InputValueList.NickName = valueNickName;
        InputValueList.ListMode = GH_ValueListMode.DropDown;
        InputValueList.Description = valueName;
        // Cleared first so only the given names remain; each item's expression is the name in
        // double quotes, so it evaluates to a string.
        InputValueList.ListItems.Clear();


        // Before targeting location we have to prepare attributes
        InputValueList.CreateAttributes();

        // Add string values
        foreach (string Name in StringList)
        {
            var valueListItem = new GH_ValueListItem(Name, "\"" + Name + "\"");
            InputValueList.ListItems.Add(valueListItem);
        }

        // This will position bounds based on number of items
        InputValueList.Attributes.PerformLayout();

        // Add newly created ValueList (VL) to document
        param.OnPingDocument().AddObject(InputValueList, false, int.MaxValue);

        // Set position of VL
        float locationOfVL = param.Attributes.Bounds.Left - InputValueList.Attributes.Bounds.Width - 30;
        // Set Pivot Location before connecting
        InputValueList.Attributes.PerformLayout();
        // Places the list 30 units to the left of the parameter, shifted down by offsetY.
        InputValueList.Attributes.Pivot = new PointF(locationOfVL, param.Attributes.Bounds.Y + offsetY);

        // Connect the value list to the parameter
        param.AddSource(InputValueList);

        // Lastly reemit Canvas Document to Recalculate solution
        InputValueList.ExpireSolution(true);
    }


    /// <summary>
    /// Returns false and leaves things unchanged unless the only source is a GH_ValueList whose
    /// item names differ from StringList.
    /// </summary>
    private static bool CheckUpdateValueList(IGH_Param param, List<string> StringList, float offsetY)
    {

        if (param.SourceCount != 1)
            return false;

        if (param.Sources[0] is not GH_ValueList valueList)
            return false;

        // Check if the value is the same.
        if (valueList.ListItems.Select(x => x.Name).SequenceEqual(StringList))
            return false;

        // Replace string values
        valueList.ListMode = GH_ValueListMode.DropDown;
        valueList.ListItems.Clear();
        // Add string values
        foreach (string Name in StringList)
        {
            var valueListItem = new GH_ValueListItem(Name, "\"" + Name + "\"");
            valueList.ListItems.Add(valueListItem);
        }

        // Clear value list data from canvas
        valueList.ClearData();
        // This will position bounds based on number of items
        valueList.Attributes.PerformLayout();

        // Set position of VL
        float locationOfVL = param.Attributes.Bounds.Left - valueList.Attributes.Bounds.Width - 30 + offsetY;
        // Set Pivot Location before connecting
        valueList.Attributes.Pivot = new PointF(locationOfVL, param.Attributes.Bounds.Y);

        // Lastly reemit Canvas Document to Recalculate solution
        valueList.ExpireSolution(true);

        return true;
    }

}
