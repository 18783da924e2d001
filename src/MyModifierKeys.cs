using System;

namespace ACDMiniClient
{
    /// <summary>
    /// The modifier keys of a hot key, with the values that RegisterHotKey expects. A shortcut reads like Control.F9.
    /// </summary>
    [Flags]
    public enum MyModifierKeys : uint
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Win = 8
    }
}
