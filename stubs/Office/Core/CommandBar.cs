// Stand-in for Office's command bars (Microsoft.Office.Core): Excel's "Cell" context menu, its controls and buttons.
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlPopup = 10
    }

    public enum MsoButtonStyle
    {
        msoButtonAutomatic,
        msoButtonIcon,
        msoButtonCaption,
        msoButtonIconAndCaption
    }

    public class CommandBars
    {
        CommandBar cell = new CommandBar { Name = "Cell" };

        /// <summary>
        /// In this stub every name gives the one Cell bar, while Office looks the bar up by its
        /// name.
        /// </summary>
        public CommandBar this[string name] => cell;
    }

    public class CommandBar
    {
        public CommandBar()
        {
            Reset();
        }

        public string Name { get; set; }
        public CommandBarControls Controls { get; } = new CommandBarControls();

        public void Reset()
        {
            Controls.L.Clear();
            foreach (var c in new[] { "Cu&t", "&Copy", "&Paste", "Paste &Special...", "&Insert...", "&Delete...", "Clear Co&ntents", "&Format Cells..." })
            {
                Controls.L.Add(new CommandBarButton { Caption = c, Parent = Controls });
            }
        }
    }

    public class CommandBarControls
    {
        internal List<CommandBarControl> L = new List<CommandBarControl>();

        public int Count => L.Count;
        public CommandBarControl this[int index] => L[index - 1];

        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            var b = new CommandBarButton { Parent = this };
            // Every argument but Before is ignored and a button is always added; Office adds a
            // popup when Type is msoControlPopup.
            L.Insert(Before is int i ? i - 1 : L.Count, b);
            return b;
        }
    }

    public class CommandBarControl
    {
        internal CommandBarControls Parent;

        public string Caption { get; set; }
        public bool BeginGroup { get; set; }

        public void Delete()
        {
            Parent.L.Remove(this);
        }

        public virtual void Execute()
        {
        }
    }

    public class CommandBarButton : CommandBarControl
    {
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public MsoButtonStyle Style { get; set; }

        public override void Execute()
        {
            bool cancel = false;
            Click?.Invoke(this, ref cancel);
        }
    }
}
