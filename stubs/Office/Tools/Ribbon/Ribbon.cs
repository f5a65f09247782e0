// Stand-in for the VSTO ribbon types (Microsoft.Office.Tools.Ribbon).
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonUI
    {
        public string ActiveTab { get; private set; }

        /// <summary>
        /// In this stub ActivateTab only records the id in ActiveTab, a property that the Office
        /// ribbon interface lacks. In Office the call switches the tab that is shown.
        /// </summary>
        public void ActivateTab(string id)
        {
            ActiveTab = id;
        }
    }

    public class RibbonComponent
    {
        public string Name { get; set; }
        public RibbonUI RibbonUI { get; } = new RibbonUI();
    }

    public class RibbonBase : RibbonComponent
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public class RibbonTab : RibbonComponent
    {
        public string Label { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class RibbonControl : RibbonComponent
    {
        public bool Enabled { get; set; } = true;
        public string Label { get; set; }
    }

    public class RibbonDropDownItem
    {
        public string Label { get; set; }
        public object Tag { get; set; }
    }

    public class RibbonDropDown : RibbonControl
    {
        int index;

        public List<RibbonDropDownItem> Items { get; } = new List<RibbonDropDownItem>();

        public int SelectedItemIndex
        {
            get => index;
            set => index = value;
        }

        public RibbonDropDownItem SelectedItem
        {
            get => Items.Count == 0 ? null : Items[index];
            set => SelectedItemIndex = Items.IndexOf(value);
        }
    }

    public class RibbonButton : RibbonControl
    {
        public event EventHandler Click;

        public void PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RibbonToggleButton : RibbonButton
    {
        public bool Checked { get; set; }
    }
}
