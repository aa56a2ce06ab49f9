using System.Windows.Controls;

namespace UpdateYeti
{
    /// <summary>
    ///     Interaction logic for MinusButton.xaml
    /// </summary>
    public partial class MinusButton : UserControl
    {
        /// <summary>
        /// Unlike PlusButton and CloseButton, this control exposes no brush property.
        /// </summary>
        public MinusButton()
        {
            InitializeComponent();
        }
    }
}
