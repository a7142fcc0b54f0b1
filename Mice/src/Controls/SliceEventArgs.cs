/*
 * Event data holding three settable integers: SetSlice, Delta and Thickness.
 */
using System;

namespace Mice.Controls {
    class SliceEventArgs : EventArgs {
        public int SetSlice { get; set; }
        public int Delta { get; set; }
        public int Thickness { get; set; }
    }
}
