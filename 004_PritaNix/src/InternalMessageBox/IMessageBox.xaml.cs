/*
 * Shows message boxes inside the application window instead of as separate windows. A static Show
 * call builds one box from text and an icon, or from any control, adds it to the single shared
 * MessageBoxPanel, and makes that panel visible. GetMessageboxPanel must run first, because every
 * Show overload does nothing at all while the shared panel is null. Each box sets up its buttons
 * through SetButtons. A click first removes the box through CleanUp, then passes a
 * MessageBoxResult to the caller's ReadyFunc. Several boxes can be open in the panel at once, and
 * the panel collapses again when the last one is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace PritaNix.InternalMessageBox
{
    /// <summary>
    /// Interaction logic for IMessageBox.xaml
    /// </summary>
    public delegate void ReadyFunc(MessageBoxResult result);

    public partial class IMessageBox : UserControl
    {
        /// <summary>
        /// The one panel shared by all boxes. GetMessageboxPanel creates it lazily, and it is never
        /// replaced afterwards.
        /// </summary>
        private static MessageBoxPanel _messageBoxPanel;
        /// <summary>
        /// Holds the last control passed to a control-based constructor. It is shared across all
        /// boxes, so with several open it refers to the newest such box, and text-based boxes leave
        /// it unchanged.
        /// </summary>
        private static Control _control;

        /// <summary>
        /// A ReadyFunc can read the hosted control back through this, for example to take input
        /// after the box closed, because CleanUp does not clear it.
        /// </summary>
        public static Control Control
        {
            get
            {
                return _control;
            }
        }

        /// <summary>
        /// Button layout, kept so the click handlers can map a button to Yes/No or to OK/Cancel.
        /// </summary>
        private MessageBoxButton _buttons;
        /// <summary>
        /// Callback that receives the result. It may be null, in which case a click only closes the
        /// box.
        /// </summary>
        private readonly ReadyFunc _readyFunc;

        /// <summary>
        /// Hosts a caller-supplied control in place of text and icon. With a null control the
        /// content grid stays empty and only the buttons show.
        /// </summary>
        private IMessageBox(Control control, MessageBoxButton buttons, ReadyFunc func)
        {
            InitializeComponent();
            _readyFunc = func;
            _control = control;

            // Removes whatever the XAML placed in the grid so that only the supplied control is
            // shown. WPF rejects adding an element that already has a parent elsewhere.
            ContentGrid.Children.Clear();
            if (control != null)
            {
                ContentGrid.Children.Add(control);
            }
            
            SetButtons(buttons, null, null, null);
        }

        /// <summary>
        /// Same as the control constructor, but the button captions can be replaced. A null or
        /// empty caption keeps the localized default.
        /// </summary>
        private IMessageBox(Control control, MessageBoxButton buttons, string textPositive, string textNegative, string textCancel, ReadyFunc func)
        {
            InitializeComponent();
            _readyFunc = func;
            _control = control;

            ContentGrid.Children.Clear();
            if (control != null)
            {
                ContentGrid.Children.Add(control);
            }

            SetButtons(buttons, textPositive, textNegative, textCancel);
        }

        /// <summary>
        /// Text box with one of the four predefined icons, each looked up as a resource by its key.
        /// FindResource throws if a key is missing.
        /// </summary>
        private IMessageBox(string text, IMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func)
        {
            InitializeComponent();
            _readyFunc = func;
            textBlock1.Text = text;
            if (image == IMessageBoxImage.Question)
            {
                image1.Source = (ImageSource)this.FindResource("imageQuestion");
            }
            else if (image == IMessageBoxImage.Warning)
            {
                image1.Source = (ImageSource)this.FindResource("imageWarning");
            }
            else if (image == IMessageBoxImage.Error)
            {
                image1.Source = (ImageSource)this.FindResource("imageError");
            }
            else if (image == IMessageBoxImage.Info)
            {
                image1.Source = (ImageSource)this.FindResource("imageInfo");
            }

            SetButtons(buttons, null, null, null);
        }

        /// <summary>
        /// Like the constructor above, but the caption overrides go straight to SetButtons.
        /// </summary>
        private IMessageBox(string text, IMessageBoxImage image, MessageBoxButton buttons, string textPositive, string textNegative, string textCancel, ReadyFunc func)
        {
            InitializeComponent();
            _readyFunc = func;
            textBlock1.Text = text;
            if (image == IMessageBoxImage.Question)
            {
                image1.Source = (ImageSource)this.FindResource("imageQuestion");
            }
            else if (image == IMessageBoxImage.Warning)
            {
                image1.Source = (ImageSource)this.FindResource("imageWarning");
            }
            else if (image == IMessageBoxImage.Error)
            {
                image1.Source = (ImageSource)this.FindResource("imageError");
            }
            else if (image == IMessageBoxImage.Info)
            {
                image1.Source = (ImageSource)this.FindResource("imageInfo");
            }
            SetButtons(buttons, textPositive, textNegative, textCancel);
        }

        /// <summary>
        /// Uses a caller-supplied image. With null the image is hidden, and Hidden, unlike
        /// Collapsed, keeps its layout space.
        /// </summary>
        private IMessageBox(string text, ImageSource image, MessageBoxButton buttons, ReadyFunc func)
        {
            InitializeComponent();
            _readyFunc = func;
            textBlock1.Text = text;
            if (image != null)
            {
                image1.Source = image;
            }
            else
            {
                image1.Visibility = Visibility.Hidden;
            }

            SetButtons(buttons, null, null, null);
        }

        /// <summary>
        /// There are two button layouts. OK alone uses button4 and collapses stackPanel1, while
        /// every other choice fills button1 and button2, and YesNoCancel also shows button3. Custom
        /// captions are applied afterwards and win over the localized defaults. textPositive goes
        /// to both button1 and button4, so it works in either layout. Example: YesNo with
        /// textNegative "Later" gives the captions Yes and Later.
        /// </summary>
        private void SetButtons(MessageBoxButton buttons, string textPositive, string textNegative, string textCancel)
        {
            _buttons = buttons;
            if (buttons == MessageBoxButton.OK)
            {
                button4.Content = LanguageStrings.Instance.Ok;
                stackPanel1.Visibility = Visibility.Collapsed;
                button4.Visibility = Visibility.Visible;
            }
            else if (buttons == MessageBoxButton.OKCancel)
            {
                button1.Content = LanguageStrings.Instance.Ok;
                button2.Content = LanguageStrings.Instance.Cancel;
            }
            else if (buttons == MessageBoxButton.YesNo)
            {
                button1.Content = LanguageStrings.Instance.Yes;
                button2.Content = LanguageStrings.Instance.No;
            }
            else if (buttons == MessageBoxButton.YesNoCancel)
            {
                button1.Content = LanguageStrings.Instance.Yes;
                button2.Content = LanguageStrings.Instance.No;
                button3.Content = LanguageStrings.Instance.Cancel;
                button3.Visibility = Visibility.Visible;
            }

            if (!string.IsNullOrEmpty(textPositive))
            {
                button1.Content = textPositive;
                button4.Content = textPositive;
            }

            if (!string.IsNullOrEmpty(textNegative))
            {
                button2.Content = textNegative;
            }

            if (!string.IsNullOrEmpty(textCancel))
            {
                button3.Content = textCancel;
            }
        }

        /// <summary>
        /// Positive button. CleanUp runs before the callback, so the box is already gone when
        /// ReadyFunc runs, and a Show called from inside the callback makes the panel visible again
        /// even if CleanUp had just collapsed it.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            CleanUp();
            // yes
            if (_readyFunc != null)
            {
                // Yes for the two Yes/No layouts; OK for OK and OKCancel.
                if (_buttons == MessageBoxButton.YesNo || _buttons == MessageBoxButton.YesNoCancel)
                {
                    _readyFunc.Invoke(MessageBoxResult.Yes);
                }
                else
                {
                    _readyFunc.Invoke(MessageBoxResult.OK);
                }
            }
        }

        /// <summary>
        /// Negative button. It reports No for the Yes/No layouts and Cancel otherwise, so the
        /// second button of OKCancel yields Cancel.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            CleanUp();
            // no
            if (_readyFunc != null)
            {
                if (_buttons == MessageBoxButton.YesNo || _buttons == MessageBoxButton.YesNoCancel)
                {
                    _readyFunc.Invoke(MessageBoxResult.No);
                }
                else
                {
                    _readyFunc.Invoke(MessageBoxResult.Cancel);
                }
            }
        }

        /// <summary>
        /// Third button, made visible only for YesNoCancel. It always reports Cancel.
        /// </summary>
        private void button3_Click(object sender, RoutedEventArgs e)
        {
            CleanUp();
            // cancel
            if (_readyFunc != null)
            {
                _readyFunc.Invoke(MessageBoxResult.Cancel);
            }
        }

        /// <summary>
        /// Takes this box out of the shared panel and hides the panel once no more than one child
        /// is left. Example: with 3 children before a click, removal leaves 2 and the panel stays
        /// visible; with 2 before, removal leaves 1 and the panel collapses.
        /// </summary>
        private void CleanUp()
        {
            // remove the message
            if (_messageBoxPanel != null)
            {
                _messageBoxPanel.Panel.Children.Remove(this);
                if (_messageBoxPanel.Panel.Children.Count <= 1) // one is the container itself
                {
                    _messageBoxPanel.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Zum Panel hinzufügen!
        /// </summary>
        /// <returns></returns>
        public static MessageBoxPanel GetMessageboxPanel()
        {
            // Created on the first call. Later calls return the same panel, which is the only
            // target of every Show overload.
            if (_messageBoxPanel == null)
            {
                _messageBoxPanel = new MessageBoxPanel();
            }
            return _messageBoxPanel;
        }

        /// <summary>
        /// Each Show adds a new box next to any already shown rather than replacing one, then
        /// forces the panel visible.
        /// </summary>
        public static void Show(string text, IMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func)
        {
            if (_messageBoxPanel != null)
            {
                var mb = new IMessageBox(text, image, buttons, func);
                _messageBoxPanel.Panel.Children.Add(mb);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        public static void Show(Control control, MessageBoxButton buttons, ReadyFunc func)
        {
            if (_messageBoxPanel != null)
            {
                var mb = new IMessageBox(control, buttons, func);
                _messageBoxPanel.Panel.Children.Add(mb);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        public static void Show(string text, ImageSource image, MessageBoxButton buttons, ReadyFunc func)
        {
            if (_messageBoxPanel != null)
            {
                var mb = new IMessageBox(text, image, buttons, func);
                _messageBoxPanel.Panel.Children.Add(mb);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Info icon, OK button and no callback, so this box only informs and closes on click.
        /// </summary>
        public static void Show(string text)
        {
            if (_messageBoxPanel != null)
            {
                var mb = new IMessageBox(text, IMessageBoxImage.Info, MessageBoxButton.OK, null);
                _messageBoxPanel.Panel.Children.Add(mb);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Builds the box with the default captions, then calls SetButtons again with the custom
        /// ones, which overwrite those defaults.
        /// </summary>
        public static void Show(string text, ImageSource image, MessageBoxButton buttons, string textPositive, string textNegative, string textCancel, ReadyFunc func)
        {
            if (_messageBoxPanel != null)
            {
                var mb = new IMessageBox(text, image, buttons, func);
                mb.SetButtons(buttons, textPositive, textNegative, textCancel);
                _messageBoxPanel.Panel.Children.Add(mb);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Caption overrides are handled inside the constructor here, so no second SetButtons call
        /// is needed.
        /// </summary>
        public static void Show(Control control, MessageBoxButton buttons, string textPositive, string textNegative, string textCancel, ReadyFunc func)
        {
            if (_messageBoxPanel != null)
            {
                var mb = new IMessageBox(control, buttons, textPositive, textNegative, textCancel, func);
                _messageBoxPanel.Panel.Children.Add(mb);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        public static void Show(string text, IMessageBoxImage image, MessageBoxButton buttons, string textPositive, string textNegative, string textCancel, ReadyFunc func)
        {
            if (_messageBoxPanel != null)
            {
                var mb = new IMessageBox(text, image, buttons, textPositive, textNegative, textCancel, func);
                _messageBoxPanel.Panel.Children.Add(mb);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }
    }
}
