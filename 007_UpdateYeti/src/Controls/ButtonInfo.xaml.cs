/*
 * A clickable user control showing an image, a title and an information text, which raises its own
 * Click event when the left mouse button is released over it. Title and Information are dependency
 * properties whose change callbacks copy each new value into the named text elements, so values
 * set by bindings or styles reach the display as well as values set in code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using UpdateYeti.Model.Software;

namespace UpdateYeti.Controls
{
    /// <summary>
    /// Interaction logic for ButtonInfo.xaml
    /// </summary>
    public partial class ButtonInfo : UserControl
    {
        /// <summary>
        /// Set on left button down and cleared on release or when the mouse leaves; exposed
        /// read-only through MPressed.
        /// </summary>
        private bool m_pressed = false;

        public bool MPressed
        {
            get { return m_pressed; }
        }

        public ButtonInfo() {
            InitializeComponent();
        }

        /// <summary>
        /// Reads and writes the Source of the inner m_image element directly, so this is a plain
        /// CLR property and cannot be bound.
        /// </summary>
        public ImageSource Image
        {
            get { return m_image.Source; }
            set { m_image.Source = value; }
        }

        /// <summary>
        /// Registered with a change callback so that any SetValue, including one made by a binding
        /// that skips the CLR setter, updates m_title.
        /// </summary>
        public static DependencyProperty TitleProperty =
            DependencyProperty.Register(
                "Title",
                typeof(String),
                typeof(ButtonInfo),
                new PropertyMetadata(TitleCallback)
                );

        private static void TitleCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((ButtonInfo)d).m_title.Text = (string)e.NewValue;
        }

        public String Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); m_title.Text = value; }
        }

        public static DependencyProperty InformationProperty =
            DependencyProperty.Register(
                "Information",
                typeof(String),
                typeof(ButtonInfo),
                new PropertyMetadata(InformationCallback)
                );

        private static void InformationCallback(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((ButtonInfo)d).m_info.Text = (string)e.NewValue;
        }

        public String Information
        {
            get { return (string)GetValue(InformationProperty); }
            set { SetValue(InformationProperty, value); m_info.Text = value; }
        }

        private void window_MouseLeftButtonDown(object sender,
            System.Windows.Input.MouseButtonEventArgs e)
        {
            m_pressed = true;
        }

        private void window_MouseLeftButtonUp(object sender,
            MouseButtonEventArgs e)
        {
            // The event is raised with null arguments, so handlers must not rely on the EventArgs
            // parameter.
            if (this.Click != null) Click(this, null);
            m_pressed = false;
        }

        private void window_MouseLeave(object sender,
            System.Windows.Input.MouseEventArgs e)
        {
            m_pressed = false;
        }

        public event EventHandler Click;
    }
}
