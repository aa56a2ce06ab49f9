using System.Windows;
using System.Windows.Controls;

namespace UpdateYeti.Controls.Recommender
{
    /// <summary>
    /// A short message shown over the recommender for a few seconds.
    /// </summary>
    public partial class Toast : UserControl
    {
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(Toast));

        public Toast()
        {
            InitializeComponent();
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }
    }
}
