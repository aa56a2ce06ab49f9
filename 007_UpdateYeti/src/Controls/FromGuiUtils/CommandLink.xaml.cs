using System;
using System.Windows;
using System.Windows.Input;

namespace UpdateYeti.Controls.FromGuiUtils
{
    /// <summary>
    /// Interaction logic for CommandLink.xaml
    /// </summary>
    public partial class CommandLink
    {
        public event EventHandler Click;

        public CommandLink()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Info and Title store nothing themselves; they read and write the m_info and m_text text
        /// blocks.
        /// </summary>
        public string Info
        {
            get { return m_info.Text; }
            set { m_info.Text = value; }
        }

        public string Title
        {
            get { return m_text.Text; }
            set { m_text.Text = value; }
        }

        /// <summary>
        /// A left click (button released over the link) raises Click.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            var click = Click;
            if (click != null) click(this, EventArgs.Empty);
        }
    }
}
