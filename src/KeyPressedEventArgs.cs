using System;
using System.Windows.Input;
using System.Windows.Forms;

namespace ACDMiniClient
{
    /// <summary>
    /// Event Args for the event that is fired after the hot key has been pressed.
    /// </summary>
    public class KeyPressedEventArgs : EventArgs
    {
        private MyModifierKeys _modifier;
        private Keys _key;

        internal KeyPressedEventArgs( MyModifierKeys modifier, Keys key )
        {
            _modifier = modifier;
            _key = key;
        }

        public MyModifierKeys Modifier
        {
            get { return _modifier; }
        }

        public Keys Key
        {
            get { return _key; }
        }
        /// <summary>
        /// Yields "modifier.key", the same form RegisterHotKeyImpl parses; it is compared with
        /// Config.PhoneSelectShortcut to choose the phone-select path.
        /// </summary>
        public string getFullRepresentation()
        {
            return _modifier.ToString() + "." + _key.ToString();
        }
    }
}
