/*
 * Event data carrying the setting whose value or category visibility changed.
 */
using System;

namespace Mice.Nodes
{
    class SettingChangedEventArgs : EventArgs
    {
        public NodeSetting Setting { get; private set; }

        public SettingChangedEventArgs(NodeSetting setting)
        {
            Setting = setting;
        }
    }
}
