/*
 * A ScrollViewer wrapping a vertical StackPanel, which keeps each child's width fixed to the width
 * of the visible area as the list resizes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// List implementation with size changed handling
/// </summary>


namespace PritaNix {
	public class UIList : ScrollViewer
	{		
		public StackPanel StackPanel {
			get { return this.Content as StackPanel; }
		}

		public UIElementCollection Items {
			get { return StackPanel.Children; }
		}

		
		public UIList() {
			Content = new StackPanel();
			StackPanel.Orientation = Orientation.Vertical;
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			// Subtracts the old gap between the outer width and the viewport; for example, a
			// previous width of 300 and a viewport of 283 give 17, so a new width of 400 sets the
			// children to 383.
			double difference = sizeInfo.PreviousSize.Width - ViewportWidth;
			RefreshContentSize( sizeInfo.NewSize.Width - difference );
		}

		public void RefreshContentSize(double width ) {
			foreach ( FrameworkElement child in Items )
			{
				// Setting both MinWidth and MaxWidth fixes each child at exactly this width.
				child.MinWidth = width;
				child.MaxWidth = width;
			}
		}

		public void RefreshContentSize()
		{
			RefreshContentSize(ViewportWidth);
		}
	}
}
