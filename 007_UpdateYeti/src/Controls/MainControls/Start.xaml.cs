using System.Windows;
using System.Windows.Controls;
using PritaNix;
using UpdateYeti.Model;

namespace UpdateYeti.Controls.MainControls
{
    /// <summary>
    /// The main screen: one row per installed program of the main model. The detail view and the
    /// commands that link programs come back here.
    /// </summary>
    public partial class Start : UserControl
    {
        private bool _initialized;

        public Start(FormSwitcher formSwitcher)
        {
            FormSwitcher = formSwitcher;
            InitializeComponent();
            Instance = this;
        }

        public static Start Instance { get; private set; }

        public FormSwitcher FormSwitcher { get; private set; }

        /// <summary>
        /// The first time, the main model (the static_model resource) is created, which scans the
        /// programs; it becomes the window's data, or refreshes when a second start woke a
        /// background run.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_initialized) return;
            _initialized = true;
            var model = (MainModel)FindResource("static_model");
            model.FullyInitialized += (s, args) => model.Loading = false;
            // A background run's model was initialised before its window first showed this screen.
            if (model.IsFullyInitialized) model.Loading = false;
            if (MainWindow.Instance.FlagRefreshFromBackground)
            {
                model.FlagRefreshFromBackground = true;
                model.RefreshCommand.Execute(null);
            }
            else
            {
                MainWindow.Instance.DataContext = model;
                MainWindow.Instance.InvokePropertyChanged("DataContext");
            }
        }
    }
}
