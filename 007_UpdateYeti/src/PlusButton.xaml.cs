using System.Windows.Controls;
using System.Windows.Media;

namespace UpdateYeti
{
    /// <summary>
    ///     Interaction logic for PlusButton.xaml
    /// </summary>
    public partial class PlusButton : UserControl
    {
        public PlusButton()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Gets or sets the button brush fill.
        /// </summary>
        /// <value>The button brush fill.</value>
        public Brush ButtonBrush
        {
            get { return m_rect1.Fill; }
            set
            {
                m_rect.Fill = value;
                m_rect1.Fill = value;
                m_rect2.Fill = value;
            }
        }
    }
}
