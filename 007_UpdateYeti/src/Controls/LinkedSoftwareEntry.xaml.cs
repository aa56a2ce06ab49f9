/*
 * Code-behind for the LinkedSoftwareEntry2 user control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
 
namespace UpdateYeti.Controls
{
    /// <summary>
    /// Interaktionslogik für LinkedSoftwareEntry.xaml
    /// </summary>
    public partial class LinkedSoftwareEntry2 : UserControl
    {
        public LinkedSoftwareEntry2()
        {
            InitializeComponent();
        }
    }
}
