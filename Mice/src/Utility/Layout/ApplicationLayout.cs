/*
 * Records a named layout as one list of objects to hide and another to show, and applies both when
 * Activate is called. SetVisibility sorts each list by runtime type into toolbars, bar items and
 * dock panels, and ignores any other object. Among the dock panels it keeps only those with no
 * parent panel in the same list, so a whole dock group is restored or hidden through its outermost
 * panel.
 */
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using System.Collections.Generic;
using System.IO;

namespace Mice.Utility.Layout
{
    class ApplicationLayout
    {
        public string Name { get; set; }

        public List<object> VisibleList { get; set; }

        public List<object> HiddenList { get; set; }

        public MemoryStream Layout { get; set; }

        public ApplicationLayout(string name)
        {
            Name = name;
            VisibleList = new List<object>();
            HiddenList = new List<object>();
        }

        public void Hide(params object[] objects)
        {
            HiddenList.AddRange(objects);
        }

        public void Show(params object[] objects)
        {
            VisibleList.AddRange(objects);
        }

        public void Activate()
        {
            // Hiding runs before showing, so an object placed in both lists ends up visible.
            SetVisibility(HiddenList, false);
            SetVisibility(VisibleList, true);
        }

        private void SetVisibility(List<object> items, bool visible)
        {
            List<DockPanel> dockPanels = new List<DockPanel>();
            List<DockPanel> visiblePanels = new List<DockPanel>();
            List<Bar> toolbars = new List<Bar>();
            List<BarItem> barItems = new List<BarItem>();

            foreach (object obj in items)
            {
                // Bar and DockPanel must match the exact type, while bar items match any type
                // derived from BarItem; anything else is dropped without error.
                if (obj.GetType() == typeof(Bar))
                    toolbars.Add(obj as Bar);
                else if (obj.GetType().IsSubclassOf(typeof(BarItem)))
                    barItems.Add(obj as BarItem);
                else if (obj.GetType() == typeof(DockPanel))
                    dockPanels.Add(obj as DockPanel);
            }

            //figure out parents (i.e., only make visible, what's suppossed to be visible)
            foreach (DockPanel panel in dockPanels)
            {
                // A panel stays in visiblePanels only if no panel in the list has it as a child.
                // For example, a container listed together with its two tabbed children leaves
                // only the container, and Restore or Hide is then called on the container alone.
                visiblePanels.Add(panel);

                foreach (DockPanel parent in dockPanels)
                {
                    if (parent.HasAsChild(panel))
                        visiblePanels.Remove(panel);
                }
            }

            //make toolbars visible
            foreach (Bar toolbar in toolbars)
                toolbar.Visible = visible;

            //make bar items visible
            foreach (BarItem barItem in barItems)
                barItem.Visibility = visible ? BarItemVisibility.Always : BarItemVisibility.Never;

            //make dockpanels visible
            foreach (DockPanel panel in visiblePanels)
            {
                // Restore is called only on hidden panels and Hide only on visible ones, so panels
                // in any other DockVisibility state, such as AutoHide, are left as they are.
                if (visible && panel.Visibility == DockVisibility.Hidden)
                    panel.Restore();
                else if (!visible && panel.Visibility == DockVisibility.Visible)
                    panel.Hide();
            }
        }
    }
}
