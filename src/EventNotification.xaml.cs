using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ACDMiniClient
{
    /// <summary>
    /// Interaktionslogik für EventNotification.xaml
    /// </summary>
    public partial class IncomingEventNotification : Window
    {
        /// <summary>
        /// Static so at most one notification is open at a time; only the Closed handler attached
        /// in ShowNotification resets it.
        /// </summary>
        public static bool notificationActive = false;
        private bool isMouseDown = false;

        public IncomingEventNotification()
        {
            InitializeComponent();
        }

        private void Animation_Completed( object sender, EventArgs e )
        {
            Close();
        }

        /// <summary>
        /// Shows a notification about incoming calls in the bottom right corner of the screen. The behavior of the notification can be customized
        /// via settings, it can be enabled/disabled and given a specific time.
        /// </summary>
        [SuppressMessage( "Microsoft.Reliability", "CA2000:Dispose objects before losing scope" )]
        public static void ShowNotification()
        {
            // Do nothing if it is not enabled, or if there is already an event notification shown
            if( !Config.IncomingEventPopup )
                return;
            if( notificationActive )
                return;

            // Set before the window exists and cleared when it closes, whether it closes by fading
            // out or by a click.
            notificationActive = true;
            IncomingEventNotification notification = new IncomingEventNotification();
            notification.Closed += ( sender, e ) => notificationActive = false;

            notification.Visibility = Visibility.Visible;
        }

        private void ACDEventNotification_Loaded( object sender, RoutedEventArgs e )
        {
            // Places the window 3 pixels from the right and bottom edges of the work area;
            // ActualWidth and ActualHeight are only known once the window has loaded.
            Left = SystemParameters.WorkArea.Width - ActualWidth - 3;
            Top = SystemParameters.WorkArea.Height - ActualHeight - 3;
            this.Topmost = true;

            var animation = new DoubleAnimation();
            animation.From = 1;
            animation.To = 0;
            int popupDuration = Config.IncomingEventPopupDuration;
            // Whole seconds with integer arithmetic: 10 s gives 9 s shown plus 1 s fade, 5 s gives
            // 4 + 1, and 1 s gives 0 + 1.
            int displayTime = popupDuration * 90 / 100;   // 90% of the popup time
            int fadeTime = popupDuration - displayTime;         // and 10% for fading out
            animation.BeginTime = TimeSpan.FromSeconds( displayTime );
            animation.Duration = new Duration( TimeSpan.FromSeconds( fadeTime ) );      // fade out final 10% for aesthetic reasons
            animation.AutoReverse = false;

            // Closing at the end of the fade also clears notificationActive through the Closed
            // handler.
            animation.Completed += new EventHandler( Animation_Completed );

            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add( animation );
            // The animation finds this window by its Name, resolved against the window passed to
            // Begin.
            Storyboard.SetTargetName( animation, Name );
            Storyboard.SetTargetProperty( animation, new PropertyPath( OpacityProperty ) );
            storyboard.Begin( this );
        }
        private void ACDEventNotification_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            // used to track if the mouse button was pressed down over the event notification window
            // because only then should a click event be fired when the button is released
            // (the event notification might just show up under the mouse pointer)
            isMouseDown = true;
        }

        private void ACDEventNotification_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            // The main window opens only for a press that started over this notification; a bare
            // release just closes it.
            if( isMouseDown )
            {
                MainWindow.MainWindowSingleton.ShowMiniClientMain();
            }
            isMouseDown = false;
            Close();
        }

        private void ACDEventNotification_MouseRightButtonDown( object sender, MouseButtonEventArgs e )
        {
            // used to track if the mouse button was pressed down over the event notification window
            // because only then should a click event be fired when the button is released
            // (the event notification might just show up under the mouse pointer)
            isMouseDown = true;
        }

        private void ACDEventNotification_MouseRightButtonUp( object sender, MouseButtonEventArgs e )
        {
            if( isMouseDown )
            {
                MainWindow.MainWindowSingleton.ShowMiniClientMain();
            }
            isMouseDown = false;
            Close();
        }
    }
}
