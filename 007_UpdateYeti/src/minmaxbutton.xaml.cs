using System.Windows.Controls;

namespace UpdateYeti
{
	public partial class MinMaxButton : UserControl
	{
		public enum ModusTyps { Maximize, Minimize };
		/// <summary>
		/// Defaults to Maximize; the XAML opacities already show that look, so the constructor need
		/// not call the setter.
		/// </summary>
		ModusTyps m_modus;

		public ModusTyps Modus
		{
			get { return m_modus; }
			set
			{
				m_modus = value;
				if (m_modus == ModusTyps.Maximize)
					set(1, 0);
				else
					set(0, 1);
			}
		}

		public MinMaxButton()
		{
			InitializeComponent();
		}

		void set(double maxOpacity, double minOpacity)
		{
			m_max1.Opacity = maxOpacity;
			m_max2.Opacity = maxOpacity;

			m_min1.Opacity = minOpacity;
			m_min2.Opacity = minOpacity;
			m_min3.Opacity = minOpacity;
			m_min4.Opacity = minOpacity;
		}
	}
}
