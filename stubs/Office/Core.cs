// Stand-in for Microsoft.Office.Core (office.dll): the shared Office types the add-in uses, kept in memory.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Here msoTrue is 0 and msoFalse 1, unlike office.dll, where msoTrue is -1 and msoFalse 0.
    /// </summary>
    public enum MsoTriState { msoTrue, msoFalse }
    public enum MsoShapeType { msoShapeTypeMixed, msoAutoShape, msoCallout, msoGroup, msoLine, msoPicture, msoPlaceholder, msoTable, msoTextBox, msoTextEffect }
    public enum MsoAutoShapeType { msoShapeRectangle, msoShapeNotPrimitive, msoShapeLineInverse }
    public enum MsoLanguageID { }
    public enum MsoTextOrientation { msoTextOrientationHorizontal }
    public enum MsoPresetTextEffect { msoTextEffect1 }
    public enum MsoCalloutType { msoCalloutFour }
    public enum MsoControlType { msoControlSplitDropdown }
    public enum MsoColorType { msoColorTypeRGB }
    public enum MsoCTPDockPosition { msoCTPDockPositionLeft, msoCTPDockPositionTop, msoCTPDockPositionRight, msoCTPDockPositionBottom, msoCTPDockPositionFloating }

    /// <summary>The application's controls; the undo list is the split drop-down with id 128.</summary>
    public class CommandBars
    {
        internal readonly List<CommandBarControl> Controls = new List<CommandBarControl>();

        /// <summary>
        /// Tag and Visible are ignored in this stub, unlike Office, which also filters by them.
        /// </summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible)
        {
            lock (Controls)
                return Controls.Find(c => (Type == null || Type is Missing || Equals(c.Type, Type))
                    && (Id == null || Id is Missing || c.Id == Convert.ToInt32(Id)));
        }
    }

    public class CommandBarControl
    {
        internal MsoControlType Type;
        internal int Id;
    }

    public class CommandBarComboBox : CommandBarControl
    {
        internal readonly List<string> Items = new List<string>();
        public int ListCount { get { lock (Items) return Items.Count; } }
    }

    public class TextRange2
    {
        internal Microsoft.Office.Interop.PowerPoint.TextRange Range;
        public string Text { get => Range.Text; set => Range.Text = value; }
    }

    /// <summary>A task pane shown in a document window; the Add-in Express stand-in implements it.</summary>
    public interface CustomTaskPane
    {
        object ContentControl { get; }
        MsoCTPDockPosition DockPosition { get; set; }
        bool Visible { get; set; }
        object Window { get; }
    }
}
