using System.Collections.Generic;

using Grasshopper.Kernel;
using System.Windows.Forms;
using System.Drawing.Imaging;

using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Data;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;

using MiveMex.Utils;

namespace MiveMex;

/// <summary>
/// Keeps messages and types in two parallel lists with the same index; level is accepted but not
/// stored.
/// </summary>
public class Logger()
{
    private List<string> _messages = [];
    private List<LogType> _types = [];

    public void AddLog(LogType type, int level, string message)
    {
        _messages.Add(message);
        _types.Add(type);
    }

    public void AddLogsFrom(ILogger loggerObject)
    {
        _messages.AddRange(loggerObject.Logger._messages);
        _types.AddRange(loggerObject.Logger._types);
    }

    public void AddLogsFrom(Logger other)
    {
        _messages.AddRange(other._messages);
        _types.AddRange(other._types);
    }

    /// <summary>
    /// Returns a copy of the messages with an empty entry at the front; the stored list, kept
    /// parallel to the types, is left unchanged.
    /// </summary>
    public List<string> GetMessages()
    {
        List<string> messages = new List<string>(_messages);
        messages.Insert(0, "");
        return messages;
    }
}
