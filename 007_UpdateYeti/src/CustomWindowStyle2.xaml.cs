/*
 * Provides title-bar chrome for a borderless window. Content placed inside the control goes into
 * an inner grid. The close, minimize and combined maximize/restore buttons act on the window
 * assigned through MainWindow. Assigning MainWindow calls InitResizer, registers m_move as the
 * window's move element and removes the standard window frame. From then on the min/max button's
 * mode is kept in step with the window state on activation, while dragging and on clicks.
 * MainWindow must be assigned before any button handler or check runs, because they all
 * dereference it.
 */
namespace UpdateYeti {
    using System;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for CustomWindowStyle2.xaml
    /// </summary>
    [System.Windows.Localizability(System.Windows.LocalizationCategory.Ignore)]
    [System.Windows.Markup.ContentProperty("Children")]
    public partial class CustomWindowStyle2 : UserControl {
        /// <summary>
        /// With ContentProperty("Children"), this lets elements written inside the control in XAML
        /// be added to the inner grid's existing collection rather than replace it.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
        public System.Windows.Controls.UIElementCollection Children {
            get {
                return m_grid.Children;
            }
        }

        public Boolean HasCloseBox {
            get {
                // Hidden still counts as having the box; only Collapsed reports false.
                return !(m_closeBox.Visibility == System.Windows.Visibility.Collapsed);
            }
            set {
                if (value) {
                    m_closeBox.Visibility = System.Windows.Visibility.Visible;
                }
                else {
                    m_closeBox.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        public Boolean HasMinimizeMaximizeBox {
            get {
                return !(m_minMaxBox.Visibility == System.Windows.Visibility.Collapsed);
            }
            set {
                if (value) {
                    m_minMaxBox.Visibility = System.Windows.Visibility.Visible;
                }
                else {
                    m_minMaxBox.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        private PritaNix.ShadowedWindow m_mainWindow = null;

        public PritaNix.ShadowedWindow MainWindow {
            get {
                return m_mainWindow;
            }
            set {
                // MainWindow can be assigned only once, and a second assignment throws. A null
                // value fails at InitResizer below.
                if (m_mainWindow != null)
                    throw new Exception();

                m_mainWindow = value;
                m_mainWindow.InitResizer();
                m_mainWindow.WindowMoveElement = m_move;
                m_mainWindow.WindowStyle = System.Windows.WindowStyle.None;

                
                // Activation re-syncs the button with the window state, and the immediate check
                // below covers the state at the moment of assignment.
                m_mainWindow.Activated += (a, c) => check();

                check();
            }
        }


        public CustomWindowStyle2() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Maximized shows Minimize mode, which the click handler treats as restore. Normal and
        /// Minimized both show Maximize.
        /// </summary>
        private void check() {
            if (m_mainWindow.WindowState == System.Windows.WindowState.Maximized) {
                m_minMaxBox.Modus = MinMaxButton.ModusTyps.Minimize;
            }
            else {
                m_minMaxBox.Modus = MinMaxButton.ModusTyps.Maximize;
            }
        }

        private void MinimizeButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            m_mainWindow.WindowState = System.Windows.WindowState.Minimized;
        }

        private void CloseButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            m_mainWindow.Close();
        }

        private void m_minMaxBox_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Maximize mode maximizes and any other mode restores to Normal. The mode is flipped
            // here directly rather than through check.
            if (m_minMaxBox.Modus == MinMaxButton.ModusTyps.Maximize) {
                m_mainWindow.WindowState = System.Windows.WindowState.Maximized;
                m_minMaxBox.Modus = MinMaxButton.ModusTyps.Minimize;
            }
            else {
                m_mainWindow.WindowState = System.Windows.WindowState.Normal;
                m_minMaxBox.Modus = MinMaxButton.ModusTyps.Maximize;
            }
        }

        private void m_move_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            // The left button held over the move element re-syncs the mode, so a state change
            // during a drag is reflected in the button.
            if (e.LeftButton == MouseButtonState.Pressed)
                check();
        }
    }
}
