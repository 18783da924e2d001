// Stand-in for the InputSimulator package (namespace WindowsInput), which no package registry here serves:
// the keyboard, a device, is pressed through user32 keybd_event.
using System.Runtime.InteropServices;

using WindowsInput.Native;

namespace WindowsInput
{
    public class InputSimulator
    {
        public KeyboardSimulator Keyboard { get; } = new KeyboardSimulator();
    }

    public class KeyboardSimulator
    {
        private const int KEYEVENTF_KEYUP = 0x0002;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        // presses the modifier, strokes the key, releases the modifier
        public void ModifiedKeyStroke(VirtualKeyCode modifierKeyCode, VirtualKeyCode keyCode)
        {
            keybd_event((byte)modifierKeyCode, 0, 0, 0);
            keybd_event((byte)keyCode, 0, 0, 0);
            keybd_event((byte)keyCode, 0, KEYEVENTF_KEYUP, 0);
            keybd_event((byte)modifierKeyCode, 0, KEYEVENTF_KEYUP, 0);
        }
    }
}

namespace WindowsInput.Native
{
    public enum VirtualKeyCode : ushort
    {
        CONTROL = 0x11,
        VK_C = 0x43
    }
}
