/*
 * Registers global hot keys with Windows and turns each press into work on the WPF UI thread. A
 * shortcut string of the form "Modifier.Key" is parsed into enum values and registered against the
 * handle of a private native window, whose WndProc receives the hot-key message and raises
 * KeyPressed, which KeyboardHook relays. The first successful registration attaches one shared
 * handler. For the phone-select shortcut, that handler simulates Ctrl+C, waits, then reads the
 * clipboard and dials the longest number found in it. Any other shortcut goes to
 * MainWindow.RunScriptFromHotkey. All clipboard and UI work is marshalled through MainWindow's
 * Dispatcher after a Task.Delay.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using NLog;
using WindowsInput;

namespace ACDMiniClient
{
    /// <summary>
    /// Owns the native window and the ids of every hot key registered through it, so Dispose must
    /// run to release those registrations.
    /// </summary>
    public sealed class KeyboardHook : IDisposable
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        // Registers a hot key with Windows.
        [DllImport( "user32.dll" )]
        private static extern bool RegisterHotKey( IntPtr hWnd, int id, uint fsModifiers, uint vk );

        // Unregisters the hot key with Windows.
        [DllImport( "user32.dll" )]
        private static extern bool UnregisterHotKey( IntPtr hWnd, int id );

        // Get the currently active window in the system
        [DllImport( "user32.dll" )]
        private static extern IntPtr GetForegroundWindow();

        [DllImport( "user32.dll" )]
        private static extern int GetWindowText( IntPtr hWnd, StringBuilder text, int count );

        // Get the class name of the currently active window
        [DllImport( "user32.dll", CharSet = CharSet.Auto, SetLastError = true )]
        private static extern int GetClassName( IntPtr hWnd, StringBuilder lpClassName, int nMaxCount );

        [DllImport( "user32.dll" )]
        public static extern IntPtr PostMessage( IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam );

        [DllImport( "user32.dll", CharSet = CharSet.Unicode )]
        private static extern short VkKeyScan( char ch );

        [DllImport( "user32.dll" )]
        public static extern int SendMessage(
        IntPtr hWnd,            // handle to destination window
        uint wMsg,              // message
        IntPtr wParam,          // first message parameter
        IntPtr lParam           // second message parameter
        );

        [DllImport( "user32.dll", SetLastError = true )]
        static extern void keybd_event( byte bVk, byte bScan, int dwFlags, int dwExtraInfo );

        #region Members
        /// <summary>
        /// Created in the field initializer so its handle exists before any RegisterHotKey call;
        /// every hot key is bound to this handle.
        /// </summary>
        Window _window = new Window();
        /// <summary>
        /// Last id handed out. Ids run from 1 up to this value, for example 1, 2 and 3 after three
        /// registrations, and Dispose relies on that range.
        /// </summary>
        private int _currentId = 0;
        /// <summary>
        /// Sends the synthetic Ctrl+C that copies the current selection in the foreground
        /// application.
        /// </summary>
        InputSimulator inputSimulator = new InputSimulator();
        #endregion

        /// <summary>
        /// Re-raises the inner window's event with this object as sender, so subscribers never see
        /// the private Window type.
        /// </summary>
        public KeyboardHook()
        {
            // register the event of the inner native window.
            _window.KeyPressed += delegate( object sender, KeyPressedEventArgs args )
            {
                // With no subscribers the press is dropped silently.
                if( KeyPressed != null )
                    KeyPressed( this, args );
            };
        }

        /// <summary>
        /// Registers a hot key in the system.
        /// </summary>
        /// <param name="modifier">The modifiers that are associated with the hot key.</param>
        /// <param name="key">The key itself that is associated with the hot key.</param>
        public void RegisterHotKey( MyModifierKeys modifier, Keys key )
        {
            // increment the counter.
            _currentId++;

            // register the hot key.
            if( !RegisterHotKey( _window.Handle, _currentId, (uint)modifier, (uint)key ) )
                throw new InvalidOperationException( "Couldn’t register the hot key." );
        }

        /// <summary>
        /// A hot key has been pressed.
        /// </summary>
        public event EventHandler<KeyPressedEventArgs> KeyPressed;

        #region IDisposable Members

        /// <summary>
        /// Unregisters ids from _currentId down to 1 before destroying the handle, because
        /// UnregisterHotKey needs the handle that the keys were registered with. Return values are
        /// ignored, so an id that failed to register is simply skipped.
        /// </summary>
        public void Dispose()
        {
            // unregister all the registered hot keys.
            for( int i = _currentId; i > 0; i-- )
            {
                UnregisterHotKey( _window.Handle, i );
            }

            // dispose the inner native window.
            _window.Dispose();
        }

        #endregion

        /// <summary>
        /// Entry point for configured shortcut strings. Blank input registers nothing, and parse or
        /// registration errors are shown through CommonTools.ErrorMessage instead of propagating,
        /// so the caller continues.
        /// </summary>
        internal void RegisterHotKey( string shortcut )
        {
            try
            {
                logger.Info( "shortcut={0}", shortcut );

                if( string.IsNullOrWhiteSpace( shortcut ) )
                    return;

                RegisterHotKeyImpl( shortcut );
            }
            catch( Exception ex )
            {
                CommonTools.ErrorMessage( ex.Message );
            }
        }

        #region Get active window class name
        private string GetClassNameOfWindow( IntPtr hwnd )
        {
            string className = "";
            StringBuilder classText = null;
            try
            {

                int nChars = 1000; //max. length of classname

                classText = new StringBuilder( "", nChars + 5 );

                //Get the window class name

                GetClassName( hwnd, classText, nChars + 2 );
                if( !string.IsNullOrEmpty( classText.ToString() ) && !String.IsNullOrWhiteSpace( classText.ToString() ) )
                    className = classText.ToString();
            }
            catch( Exception ex )
            {
                className = ex.Message;
            }
            finally
            {
                classText = null;
            }
            return className;
        }

        private string GetActiveWindowClass( IntPtr handle )
        {
            return GetClassNameOfWindow( handle );
        }

        #endregion

        /// <summary>
        /// Spaces are stripped before splitting on '.', so " X . F9 " becomes "X.F9" and yields the
        /// parts "X" and "F9". The first part must name a MyModifierKeys member and the second a
        /// Keys member.
        /// </summary>
        private void RegisterHotKeyImpl( string shortcut )
        {
            if( string.IsNullOrEmpty( shortcut ) )
                return;

            shortcut = shortcut.Trim().Replace( " ", "" );

            string [] parts = shortcut.Split( '.' );

            MyModifierKeys modifierKey = MyModifierKeys.None;
            Keys actionKey;
            // This TryParse overload is case-sensitive, so names must match the enum spelling
            // exactly. On failure, the message lists every valid name.
            if( !Enum.TryParse( parts[0], out modifierKey ) )
            {
                var values = string.Join( ", ", Enum.GetValues( typeof( MyModifierKeys ) ).Cast<Enum>().Select( x => x.ToString() ) );
                throw new Exception( "Not valid modifier " + parts[0] + ". Should be one of " + values + "." );
            }

            // Without a dot there is no second part, ElementAtOrDefault returns null, TryParse
            // fails, and the message reads "Not valid key .".
            if( !Enum.TryParse( parts.ElementAtOrDefault( 1 ), out actionKey ) )
            {
                var values = string.Join( ", ", Enum.GetValues( typeof( Keys ) ).Cast<Enum>().Select( x => x.ToString() ) );
                throw new Exception( "Not valid key " + parts.ElementAtOrDefault( 1 ) + ". Should be one of " + values + "." );
            }

            // Runs before the handler is attached, so a failed registration throws and leaves no
            // handler behind.
            RegisterHotKey( modifierKey, actionKey );

            // Only one handler is ever attached, however many hot keys are registered. It decides
            // per press which action to run.
            if( KeyPressed == null || KeyPressed.GetInvocationList().Length == 0 )
            {
                KeyPressed +=
                    new EventHandler<KeyPressedEventArgs>(
                        delegate( object sender, KeyPressedEventArgs args )
                        {
                            // The press is matched by comparing its "Modifier.Key" text with
                            // Config.PhoneSelectShortcut, so the configured value must use the
                            // enum names exactly.
                            if( args.getFullRepresentation() == Config.PhoneSelectShortcut )
                            {
                                // Negative delays are clamped to 0, because Task.Delay waits
                                // forever for -1 and throws for other negative values.
                                Task.Delay( Config.PhoneNumberClipboardDelay <= 0 ? 0 : Config.PhoneNumberClipboardDelay ).ContinueWith(
                                    ( t ) => SimulateWindowsMessages( args ) );
                            }
                            else
                            {
                                // The continuation runs on a thread-pool thread, which returns
                                // from the hot-key message handler at once.
                                // ProcessKeyboardShortcut then moves the work back to the UI
                                // thread.
                                Task.Delay( 0 ).ContinueWith( ( t ) => ProcessKeyboardShortcut( args ) );
                            }
                        } );
            }
        }

        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        internal void SimulateWindowsMessages( KeyPressedEventArgs args )
        {
            // Invoke blocks the calling pool thread until the lambda has run on the UI thread at
            // Render priority.
            MainWindow.MainWindowSingleton.Dispatcher.Invoke(
            new Action(
            () =>
            {
                // While a Windows key is still held, the simulated Ctrl+C would be combined with
                // it, so the method reschedules itself. The retry waits at least 1 ms and repeats
                // until both Windows keys are released.
                if( System.Windows.Input.Keyboard.IsKeyDown( System.Windows.Input.Key.LWin ) ||
                    System.Windows.Input.Keyboard.IsKeyDown( System.Windows.Input.Key.RWin ) )
                {
                    Task.Delay( Math.Max( Config.PhoneNumberClipboardDelay, 1 ) ).ContinueWith( ( t ) => SimulateWindowsMessages( args ) );
                    return;
                }

                try
                {
                    // The keystroke goes to the foreground application. The following delay gives
                    // that application time to put the selection on the clipboard before it is
                    // read.
                    inputSimulator.Keyboard.ModifiedKeyStroke( WindowsInput.Native.VirtualKeyCode.CONTROL, WindowsInput.Native.VirtualKeyCode.VK_C );
                    Task.Delay( Config.PhoneNumberClipboardDelay <= 0 ? 0 : Config.PhoneNumberClipboardDelay ).ContinueWith(
                    ( t ) => ProcessKeyboardShortcut( args ) );
                }
                catch( Exception e )
                {
                    // Errors from input simulation are shown to the user, and the clipboard step
                    // is skipped.
                    CommonTools.ErrorMessage( e.Message );
                }
            } ), System.Windows.Threading.DispatcherPriority.Render );
        }

        // ProcessKeyboardShortcut just uses Dispatcher to do work on UI thread
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        internal void ProcessKeyboardShortcut( KeyPressedEventArgs args )
        {
            // Clipboard access uses the Windows Forms Clipboard, which needs an STA thread, so the
            // work is run on the UI thread instead of the pool thread that called this.
            MainWindow.MainWindowSingleton.Dispatcher.Invoke(
            new Action(
            () =>
            {
                try
                {
                    ProcessKeyboardShortcutImpl( args );
                }
                catch( Exception ex )
                {
                    CommonTools.ErrorMessage( ex.Message );
                }
            } ), System.Windows.Threading.DispatcherPriority.Render );
        }

        // ProcessKeyboardShortcut does the actual work
        private void ProcessKeyboardShortcutImpl( KeyPressedEventArgs args )
        {
            // The phone-select shortcut always returns from this branch, even when no number is
            // found. Every other hot key falls through to the script call.
            if( args.getFullRepresentation() == Config.PhoneSelectShortcut )
            {
                // Only plain text is checked, so clipboard content in other formats is logged and
                // ignored.
                if( Clipboard.ContainsText( TextDataFormat.Text ) )
                {
                    string clipboardText = Clipboard.GetText( TextDataFormat.Text );
                    logger.Info( "Clipboard.GetText():{0}, CountryCode:{1}", clipboardText, Config.PhoneSelectCountryCode );

                    if( string.IsNullOrEmpty( clipboardText ) )
                        return;

                    string number = ExtractNumber( clipboardText );
                    // Covers a clipboard that holds no digits or '+', as well as one made only of
                    // line breaks.
                    if( string.IsNullOrWhiteSpace( number ) )
                        return;

                    MainWindow.DialNumberWithScript( number );
                }
                else
                    logger.Info( "Clipboard.ContainsText( TextDataFormat.Text ) == false" );
                return;
            }

            MainWindow.RunScriptFromHotkey( args );
        }

        private static void LogAvailableClipboardFormats()
        {
            var allDataFormats = typeof( DataFormats ).GetFields( System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static ).Select( f => f.Name ).ToList();
            var dataFormatInClipboard = allDataFormats.Where( df => Clipboard.ContainsData( df ) ).ToList();
            string result = dataFormatInClipboard.Aggregate( ( i, j ) => i + "," + j );
            logger.Info( "{0} - formats in clipboard available", result );
        }

        /// <summary>
        /// Keeps only digits, '+' and '\n', then returns the first longest line. For example, "Tel:
        /// +49 30 1234\nFax: 567" becomes "+49301234\n567", the lines have lengths 9 and 3, and
        /// "+49301234" is returned. The starting value, the whole cleaned text, survives only when
        /// every line is empty.
        /// </summary>
        private string ExtractNumber( string text )
        {
            // Carriage returns are removed here, so the split that follows effectively separates
            // on '\n' alone.
            string clipboardTextNoLetters = System.Text.RegularExpressions.Regex.Replace( text, @"[^0-9+\n]", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase );
            string [] clipboardTextSplit = clipboardTextNoLetters.Split( new string [] { "\r\n", "\r", "\n" }, StringSplitOptions.None );
            int maxDigitCount = 0;
            string clipboardTextLongestNumberNoLetters = clipboardTextNoLetters;
            foreach( string str in clipboardTextSplit )
            {
                // The strict comparison makes the earlier line win when two lines have the same
                // length.
                if( str.Length > maxDigitCount )
                {
                    clipboardTextLongestNumberNoLetters = str;
                    maxDigitCount = str.Length;
                }
            }
            return clipboardTextLongestNumberNoLetters;
        }

        /// <summary>
        /// Represents the inner native window to enable the hot key functionality.
        /// </summary>
        [SuppressMessage( "Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible" )]
        private class Window : NativeWindow, IDisposable
        {
            /// <summary>
            /// Message id that Windows posts to the registering window when one of its hot keys is
            /// pressed.
            /// </summary>
            private static int WM_HOTKEY = 0x0312;

            /// <summary>
            /// Creating the handle in the constructor is required, because RegisterHotKey needs a
            /// valid window handle to post messages to.
            /// </summary>
            public Window()
            {
                // create the handle for the window.
                this.CreateHandle( new CreateParams() );
            }

            /// <summary>
            /// Overridden to get the notifications.
            /// </summary>
            /// <param name="m"></param>
            protected override void WndProc( ref Message m )
            {
                // Default processing runs first for every message; hot-key detection follows.
                base.WndProc( ref m );

                // check if we got a hot key pressed.
                if( m.Msg == WM_HOTKEY )
                {
                    // get the keys.
                    Keys key = (Keys)( ( (int)m.LParam >> 16 ) & 0xFFFF );
                    // The low word of lParam carries the modifier flags and the high word the
                    // virtual-key code. Because both directions use plain casts, the numeric
                    // values of MyModifierKeys must equal the flags that RegisterHotKey expects.
                    MyModifierKeys modifier = (MyModifierKeys)( (int)m.LParam & 0xFFFF );

                    // invoke the event to notify the parent.
                    if( KeyPressed != null )
                        KeyPressed( this, new KeyPressedEventArgs( modifier, key ) );
                }
            }

            public event EventHandler<KeyPressedEventArgs> KeyPressed;

            #region IDisposable Members

            /// <summary>
            /// Once the handle is destroyed, messages for the hot keys can no longer be received,
            /// so KeyboardHook unregisters them before calling this.
            /// </summary>
            public void Dispose()
            {
                this.DestroyHandle();
            }

            #endregion
        }
    }
}
