// STAND-IN for Office's core types (Microsoft.Office.Core: CommandBars and the ribbon), which no package registry
// serves. Only the members that PrinoRia and its host call; the host raises what Office would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBar
    {
        public CommandBar()
        {
            Controls = new CommandBarControls();
        }

        public CommandBarControls Controls { get; private set; }
    }

    public class CommandBarControls : IEnumerable
    {
        private readonly List<CommandBarControl> list = new List<CommandBarControl>();

        public int Count { get { return list.Count; } }

        /// <summary>
        /// Only an int position works here, with 1 as the first control. Office also accepts a
        /// control's caption, which this stub's cast rejects.
        /// </summary>
        public CommandBarControl this[object Index] { get { return list[(int)Index - 1]; } }

        /// <summary>
        /// Id, Parameter, Before and Temporary are ignored, so the control is always appended. In
        /// Office, Before sets the control's position.
        /// </summary>
        public CommandBarControl Add(object Type, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            CommandBarControl control = (MsoControlType)Type == MsoControlType.msoControlPopup ? (CommandBarControl)new CommandBarPopup() : new CommandBarButton();
            list.Add(control);
            return control;
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class CommandBarControl
    {
        public CommandBarControl()
        {
            Visible = true;
        }

        public string Caption { get; set; }
        public string Tag { get; set; }
        public bool Visible { get; set; }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarPopup()
        {
            Controls = new CommandBarControls();
        }

        public CommandBarControls Controls { get; private set; }
    }

    public class CommandBarButton : CommandBarControl
    {
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public stdole.IPictureDisp Picture { get; set; }
        public stdole.IPictureDisp Mask { get; set; }

        public void Execute()
        {
            bool cancel = false;
            if (Click != null)
            {
                Click(this, ref cancel);
            }
        }
    }

    [ComVisible(true)]
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    [ComVisible(true)]
    public interface IRibbonUI
    {
    }

    // What Office does with an add-in's ribbon: reads its XML and calls the method that customUI's onLoad names.
    public class RibbonUI : IRibbonUI
    {
        public RibbonUI(IRibbonExtensibility extensibility, string ribbonID)
        {
            XElement customUI = XElement.Parse(extensibility.GetCustomUI(ribbonID));
            string onLoad = (string)customUI.Attribute("onLoad");
            if (onLoad != null)
            {
                extensibility.GetType().GetMethod(onLoad, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(extensibility, new object[] { this });
            }
        }
    }
}
