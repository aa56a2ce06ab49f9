using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Drawing;

namespace PritaNix
{
    /// <summary>
    /// Base class for all drop shadow styled borderless windows.
    /// </summary>
    /// <remarks>
    /// After initialized, will apply DropShadowBorderStyle only on GlassFrameThickness is set to either 1 or 0.
    /// If tries to set GlassFrameThickness to anything other than 1 or 0,
    /// will only set it to either 1 or 0 by the direction the property is set.
    /// </remarks>
    public class ShadowedWindow : Window
    {
        #region Interop Structures

        private const int WM_WINDOWPOSCHANGING = 0x0046;
        private const int WM_NCACTIVATE = 0x0086;
        private const int WM_DWMCOLORIZATIONCOLORCHANGED = 0x0320;

        [DllImport("User32", CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.Winapi)]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, Int32 flags);

        /// <summary>
        /// MONITORINFO is a class, so it is marshalled by reference and GetMonitorInfo fills this
        /// instance. cbSize must keep its initial value.
        /// </summary>
        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>The MONITORINFO structure contains information about a display monitor.</summary>
        /// <remarks>http://msdn.microsoft.com/en-us/library/dd145065(VS.85).aspx</remarks>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// The size, in bytes, of the structure. Set this member to sizeof(MONITORINFO) (40) before calling the GetMonitorInfo function.
            /// Doing so lets the function determine the type of structure you are passing to it.
            /// </summary>
            public Int32 cbSize = Marshal.SizeOf(typeof(MONITORINFO));

            /// <summary>
            /// A RECT structure that specifies the display monitor rectangle, expressed in virtual-screen coordinates.
            /// Note that if the monitor is not the primary display monitor, some of the rectangle's coordinates may be negative values.
            /// </summary>
            public RECT rcMonitor = new RECT();

            /// <summary>
            /// A RECT structure that specifies the work area rectangle of the display monitor that can be used by applications,
            /// expressed in virtual-screen coordinates. Windows uses this rectangle to maximize an application on the monitor.
            /// The rest of the area in rcMonitor contains system windows such as the task bar and side bars.
            /// Note that if the monitor is not the primary display monitor, some of the rectangle's coordinates may be negative values.
            /// </summary>
            public RECT rcWork = new RECT();

            /// <summary>
            /// A set of flags that represent attributes of the display monitor.
            /// </summary>
            public Int32 dwFlags = 0;
        }

        /// <summary>The RECT structure defines the coordinates of the upper-left and lower-right corners of a rectangle.</summary>
        /// <see cref="http://msdn.microsoft.com/en-us/library/dd162897%28VS.85%29.aspx"/>
        /// <remarks>
        /// By convention, the right and bottom edges of the rectangle are normally considered exclusive.
        /// In other words, the pixel whose coordinates are ( right, bottom ) lies immediately outside of the the rectangle.
        /// For example, when RECT is passed to the FillRect function, the rectangle is filled up to, but not including,
        /// the right column and bottom row of pixels. This structure is identical to the RECTL structure.
        /// </remarks>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            /// <summary>
            /// The x-coordinate of the upper-left corner of the rectangle.
            /// </summary>
            public Int32 left;
            /// <summary>
            /// The y-coordinate of the upper-left corner of the rectangle.
            /// </summary>
            public Int32 top;
            /// <summary>
            /// The x-coordinate of the lower-right corner of the rectangle.
            /// </summary>
            public Int32 right;
            /// <summary>
            /// The y-coordinate of the lower-right corner of the rectangle.
            /// </summary>
            public Int32 bottom;

            /// <summary>
            /// Width uses Abs, but Height does not, so Height is negative when bottom is above top.
            /// </summary>
            public Int32 Width
            {
                get
                {
                    return Math.Abs(right - left);  // Abs needed for BIDI OS
                }
            }
            public Int32 Height
            {
                get
                {

                    return bottom - top;
                }
            }

            public RECT(Int32 left, Int32 top, Int32 right, Int32 bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public RECT(RECT rcSrc)
            {
                this.left = rcSrc.left;
                this.top = rcSrc.top;
                this.right = rcSrc.right;
                this.bottom = rcSrc.bottom;
            }

            /// <summary>
            /// A rectangle with zero or negative width or height counts as empty.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return left >= right || top >= bottom;
                }
            }

            /// <summary>Return a user friendly representation of this struct</summary>
            public override string ToString()
            {
                // Empty is the default value, so any RECT whose four fields are all zero prints as
                // empty.
                if (this == RECT.Empty)
                {
                    return "RECT {Empty}";
                }
                return "RECT { left : " + left + " / top : " + top + " / right : " + right + " / bottom : " + bottom + " }";
            }

            /// <summary>Determine if 2 RECT are equal (deep compare)</summary>
            public override bool Equals(object obj)
            {
                if (!(obj is RECT)) { return false; }
                return (this == (RECT)obj);
            }

            /// <summary>Return the HashCode for this struct (not garanteed to be unique)</summary>
            public override int GetHashCode()
            {
                // Rectangles whose fields are permuted share a hash code. Equality still compares
                // each field.
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }


            /// <summary> Determine if 2 RECT are equal (deep compare)</summary>
            public static bool operator ==(RECT rect1, RECT rect2)
            {
                return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom);
            }

            /// <summary> Determine if 2 RECT are different(deep compare)</summary>
            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }


            /// <summary> Define the one-and-only empty RECT</summary>
            static public readonly RECT Empty;


        }//RECT	

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public Int32 x;
            public Int32 y;

            public POINT(Int32 x, Int32 y)
            {
                this.x = x;
                this.y = y;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        };
        #endregion Interop Structures


        #region Private Fields

        /// <summary>
        /// Set in the Loaded handler. ResizeWindow needs it before any resize strip is clicked.
        /// </summary>
        private HwndSource m_hwndSource;

        /// <summary>
        /// Once this is true, WM_WINDOWPOSCHANGING no longer retries the shadow.
        /// </summary>
        private bool m_shadowAttempted;

        #endregion Private Fields

        #region Public Properties

        public bool ShadowApplicationAttempted
        {
            get { return m_shadowAttempted; }
        }

        #endregion

        #region Life Cycle

        public ShadowedWindow()
        {
            this.Loaded += new RoutedEventHandler(ShadowedWindow_Loaded);
        }

        #endregion Life Cycle

        #region Movable**********************************************************************

        private UIElement m_windowMoveElement;
        /// <summary>
        /// Gets or sets the UIElement the mouse needs to be down at for the window to be moved/dragged.
        /// </summary>
        public UIElement WindowMoveElement
        {
            // Handlers are attached on every set and never detached. Assigning the same element
            // twice subscribes it twice.
            set
            {
                m_windowMoveElement = value;
                m_windowMoveElement.MouseDown += m_windowMoveElement_MouseDown;
                m_windowMoveElement.MouseMove += m_windowMoveElement_MouseMove;
            }
            get { return m_windowMoveElement; }
        }

        /// <summary>
        /// Dragging a maximized window first restores it, then drags it, then puts back the Top
        /// captured before the restore.
        /// </summary>
        void m_windowMoveElement_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //Check if we are maximized...if so un-maximize the window
            //nessacary since we have a custom border any otherway.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && this.WindowState == WindowState.Maximized)
            {
                double top = this.Top;

                this.WindowState = WindowState.Normal;
                this.DragMove();
                this.UpdateLayout();
                this.Top = top;
            }
        }

        void m_windowMoveElement_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // DragMove throws unless the left button is pressed, which this check ensures.
                DragMove();
            }
        }
        #endregion//***********************************************************Movable        



        #region Resizable*******************************************************************************

        /// <summary>
        /// Adds eight transparent 5-pixel hit strips to the content Grid. Content must already be a
        /// Grid, and the window must be loaded before a strip is clicked.
        /// </summary>
        public void InitResizer() {            
            var leftResizeRect = createRect();
            leftResizeRect.HorizontalAlignment = HorizontalAlignment.Left;
            // Each edge strip starts 5 pixels in from one end so that the corner square there
            // takes the click.
            leftResizeRect.Margin = new Thickness(0, 5, 0, 0);
            leftResizeRect.Width = 5;
            leftResizeRect.Cursor = System.Windows.Input.Cursors.SizeWE;
            leftResizeRect.MouseDown += LeftResizeRect_MouseDown;

            var rightResizeRect = createRect();
            rightResizeRect.HorizontalAlignment = HorizontalAlignment.Right;
            rightResizeRect.Margin = new Thickness(0, 5, 0, 0);
            rightResizeRect.Width = 5;
            rightResizeRect.Cursor = System.Windows.Input.Cursors.SizeWE;
            rightResizeRect.MouseDown += RightResizeRect_MouseDown;

            var bottomResizeRect = createRect();
            bottomResizeRect.VerticalAlignment = VerticalAlignment.Bottom;
            bottomResizeRect.Margin = new Thickness(5, 0, 0, 0);
            bottomResizeRect.Height = 5;
            bottomResizeRect.Cursor = System.Windows.Input.Cursors.SizeNS;
            bottomResizeRect.MouseDown += BottomResizeRect_MouseDown;

            var topResizeRect = createRect();
            topResizeRect.VerticalAlignment = VerticalAlignment.Top;
            topResizeRect.Margin = new Thickness(5, 0, 0, 0);
            topResizeRect.Height = 5;
            topResizeRect.Cursor = System.Windows.Input.Cursors.SizeNS;
            topResizeRect.MouseDown += TopResizeRect_MouseDown;

            var topLeftResizeRect = createRect();
            topLeftResizeRect.VerticalAlignment = VerticalAlignment.Top;
            topLeftResizeRect.HorizontalAlignment = HorizontalAlignment.Left;
            topLeftResizeRect.Margin = new Thickness(0);
            topLeftResizeRect.Height = 5;
            topLeftResizeRect.Width = 5;
            topLeftResizeRect.Cursor = System.Windows.Input.Cursors.SizeNWSE;
            topLeftResizeRect.MouseDown += TopLeftResizeRect_MouseDown;

            var topRightResizeRect = createRect();
            topRightResizeRect.VerticalAlignment = VerticalAlignment.Top;
            topRightResizeRect.HorizontalAlignment = HorizontalAlignment.Right;
            topRightResizeRect.Margin = new Thickness(0);
            topRightResizeRect.Height = 5;
            topRightResizeRect.Width = 5;
            topRightResizeRect.Cursor = System.Windows.Input.Cursors.SizeNESW;
            topRightResizeRect.MouseDown += TopRightResizeRect_MouseDown;

            var bottomLeftResizeRect = createRect();
            bottomLeftResizeRect.VerticalAlignment = VerticalAlignment.Bottom;
            bottomLeftResizeRect.HorizontalAlignment = HorizontalAlignment.Left;
            bottomLeftResizeRect.Margin = new Thickness(0);
            bottomLeftResizeRect.Height = 5;
            bottomLeftResizeRect.Width = 5;
            bottomLeftResizeRect.Cursor = System.Windows.Input.Cursors.SizeNESW;
            bottomLeftResizeRect.MouseDown += BottomLeftResizeRect_MouseDown;

            var bottomRightResizeRect = createRect();
            bottomRightResizeRect.VerticalAlignment = VerticalAlignment.Bottom;
            bottomRightResizeRect.HorizontalAlignment = HorizontalAlignment.Right;
            bottomRightResizeRect.Margin = new Thickness(0);
            bottomRightResizeRect.Height = 5;
            bottomRightResizeRect.Width = 5;
            bottomRightResizeRect.Cursor = System.Windows.Input.Cursors.SizeNWSE;
            bottomRightResizeRect.MouseDown += BottomRightResizeRect_MouseDown;
        }

        private System.Windows.Shapes.Rectangle createRect() {
            var rect = new System.Windows.Shapes.Rectangle();
            // A transparent brush, rather than a null Fill, keeps the rectangle hit-testable, so
            // it still receives MouseDown.
            rect.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
            rect.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
            rect.StrokeThickness = 0;
            (this.Content as System.Windows.Controls.Grid).Children.Add(rect);
            return rect;
        }

        /// <summary>
        /// ResizeWindow adds these values to SC_SIZE, so their numbers select the sizing edge and
        /// must not change.
        /// </summary>
        public enum ResizeDirection
        {
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8,
        }

        private void LeftResizeRect_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.ResizeWindow(ResizeDirection.Left);
        }

        private void RightResizeRect_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.ResizeWindow(ResizeDirection.Right);
        }

        private void BottomResizeRect_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.ResizeWindow(ResizeDirection.Bottom);
        }

        private void TopResizeRect_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.ResizeWindow(ResizeDirection.Top);
        }

        private void TopLeftResizeRect_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.ResizeWindow(ResizeDirection.TopLeft);
        }

        private void TopRightResizeRect_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.ResizeWindow(ResizeDirection.TopRight);
        }

        private void BottomLeftResizeRect_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.ResizeWindow(ResizeDirection.BottomLeft);
        }

        private void BottomRightResizeRect_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.ResizeWindow(ResizeDirection.BottomRight);
        }

        #endregion//*************************************************************************************Resizable

        

        #region Shadow Application Utility Methods
        /// <summary>
        /// Attempts to apply shadow.
        /// </summary>
        /// <remarks>
        /// Sets ShadowApplicationAttempted to true.
        /// Subsequently, since it keeps trying to apply the shadow when the window position changes, because it has been a failed attempt, 
        /// to discontinue the futile attempt,
        /// you can add custom code in derived window to retry after ShadowApplicationAttempted to false.
        /// </remarks>
        public void TryApplyShadow()
        {
            // Extends the frame one pixel into the client area at the bottom so DWM draws its
            // shadow around the borderless window.
            if (Win32.IsDwmAvailable())
            {
                Win32.MARGINS margins = new Win32.MARGINS();
                margins.bottomHeight = 1;
                margins.leftWidth = 0;
                margins.rightWidth = 0;
                margins.topHeight = 0;
                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);
                Win32.DwmExtendFrameIntoClientArea(windowInteropHelper.Handle, ref margins);
            }
            // Set even when DWM is unavailable, so later position changes do not retry.
            m_shadowAttempted = true;
        }

        #endregion Shadow Application Utility Methods

        #region Event Handlers

        private void ShadowedWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The HwndSource exists only once the window has a handle, which is why the hook is
            // added on Loaded.
            m_hwndSource = PresentationSource.FromVisual(sender as System.Windows.Media.Visual) as HwndSource;
            m_hwndSource.AddHook(new HwndSourceHook(WndProc));
            this.Activate();
        }

        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam, ShadowedWindow window)
        {
            try
            {
                // lParam points to the MINMAXINFO that Windows reads back after the message.
                // Changes take effect only through StructureToPtr below.
                MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
                // Get the window's monitor's working area & size.

                // Documentation for MonitorFromWindow: http://msdn2.microsoft.com/en-us/library/aa145064.aspx
                IntPtr monitor = MonitorFromWindow(hwnd, (int)Win32.MonitorFromFlags.MONITOR_DEFAULTTONEAREST);

                if (monitor != IntPtr.Zero)
                {
                    MONITORINFO monitorInfo = new MONITORINFO();
                    GetMonitorInfo(monitor, monitorInfo);
                    RECT rcWorkArea = monitorInfo.rcWork;
                    RECT rcMonitorArea = monitorInfo.rcMonitor;

                    // Set the maximized size.
                    mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                    mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);

                    // The maximized size equals the work area, for example 1920 - 40 = 1880 wide,
                    // so maximizing leaves the taskbar uncovered.
                    mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                    mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);

                    // Set the minimum width to the size needed to show a toolbar but not too much.
                    mmi.ptMinTrackSize.x = (int)window.MinWidth;

                    // Set the minimum height to the size needed to show just a caption bar.
                    mmi.ptMinTrackSize.y = (int)window.MinHeight;
                }

                // Any exception before this line leaves the values Windows supplied unchanged.
                Marshal.StructureToPtr(mmi, lParam, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Resize and rotate the window
        /// </summary>
        /// <param name="direction">The direction in which to resize and rotate</param>
        protected void ResizeWindow(ResizeDirection direction)
        {
            // Sends SC_SIZE plus a direction so the system runs its own sizing loop from that edge
            // or corner.
            SendMessage(m_hwndSource.Handle, Win32.WM_SYSCOMMAND, (IntPtr)(Win32.SC_SIZE + (int)direction), IntPtr.Zero);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // The background is cleared to white and the message is marked handled, so the
                // default erase does not run.
                case Win32.WM_ERASEBKGND:
                    IntPtr hdc = wParam;
                    Graphics graphics = Graphics.FromHdc(hdc);
                    graphics.Clear(System.Drawing.Color.White /* white background */);
                    handled = true;
                    break;
                case Win32.WM_GETMINMAXINFO:
                    WmGetMinMaxInfo(hwnd, lParam, this);
                    handled = true;
                    break;
                case WM_WINDOWPOSCHANGING:
                    if (!ShadowApplicationAttempted)
                    {
                        TryApplyShadow();
                    }
                    break;
                // The shadow is reapplied whenever desktop composition is turned on or off.
                case Win32.WM_DWMCOMPOSITIONCHANGED:
                    TryApplyShadow();
                    handled = true;
                    break;
                case WM_DWMCOLORIZATIONCOLORCHANGED:
                    handled = true;
                    break;
                case WM_NCACTIVATE:
                    // An lParam of -1 makes DefWindowProc process activation without repainting
                    // the nonclient area.
                    IntPtr result = Win32.DefWindowProc(hwnd, msg, wParam, new IntPtr(-1));
                    handled = true;
                    return result;
                case Win32.WM_NCCALCSIZE:
                    // Handling WM_NCCALCSIZE with wParam TRUE and returning zero makes the client
                    // area fill the whole window, which removes the standard frame.
                    if (wParam == new IntPtr(1))
                    {
                        handled = true;
                    }
                    break;
                default:
                    break;
            }
            return IntPtr.Zero;
        }
        #endregion

    }//ShadowedWindow

}
