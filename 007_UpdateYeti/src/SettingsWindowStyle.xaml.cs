/*
 * Provides borderless window chrome as a user control: XAML content goes into an inner grid, the
 * close, minimize and maximize boxes can be shown or collapsed, and the caption buttons act on a
 * host ShadowedWindow. The host is attached once through MainWindow, which removes the native
 * frame and hands this control's move element to the window. The minimize and close handlers use
 * that window, so MainWindow must be set before those buttons are clicked.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using PritaNix;

namespace UpdateYeti
{
    [ContentProperty("Children"), Localizability(LocalizationCategory.Ignore)]
    public partial class SettingsWindowStyle : UserControl
    {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public UIElementCollection Children { get { return m_grid.Children; } }

        /// <summary>
        /// Only Collapsed counts as absent; a Hidden box still reads as true.
        /// </summary>
        public bool HasCloseBox { get { return m_closeBox.Visibility != Visibility.Collapsed; } set { m_closeBox.Visibility = value ? Visibility.Visible : Visibility.Collapsed; } }
        public bool HasMinimizeBox { get { return m_minBox.Visibility != Visibility.Collapsed; } set { m_minBox.Visibility = value ? Visibility.Visible : Visibility.Collapsed; } }
        public bool HasMinimizeMaximizeBox { get { return m_minMaxBox.Visibility != Visibility.Collapsed; } set { m_minMaxBox.Visibility = value ? Visibility.Visible : Visibility.Collapsed; } }

        public SettingsWindowStyle()
        {
            InitializeComponent();
        }

        ShadowedWindow m_mainWindow = null;
        public ShadowedWindow MainWindow
        {
            get { return m_mainWindow; }
            set
            {
                // A window can be attached only once; a second assignment throws.
                if (m_mainWindow!=null) throw new Exception();
                m_mainWindow = value;

                m_mainWindow.InitResizer();
                m_mainWindow.WindowMoveElement = m_move;

                // WindowStyle None removes the native title bar so this control's boxes take its
                // place.
                m_mainWindow.WindowStyle = WindowStyle.None;

                m_mainWindow.Activated += (a, c) => check();
                
                check();
            }
        }
        
        void check()
        {
        }

        private void MinimizeButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_mainWindow.WindowState = WindowState.Minimized;
        }

        void CloseButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_mainWindow.Close();
        }

        void m_minMaxBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void m_move_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                check();
        }
    }
}
