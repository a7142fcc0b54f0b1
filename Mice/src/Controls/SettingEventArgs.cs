/*
 * Passes the edited setting and the grid's validation arguments to handlers that check variable
 * names.
 */
using Mice.Utility.Plugin;
using System;

namespace Mice.Controls
{
    internal class SettingEventArgs : EventArgs
    {
        public PluginSetting Setting { get; set; }
        public DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventArgs Args { get; set; }

        public SettingEventArgs()
        {
        }
    }
}
