/*
 * Holds a class label, a numeric value and a comment, raising a property-change notification
 * through the base class whenever one is set.
 */
using AlbeLix.Models.Bases;

namespace UpdateYeti.Model
{
	public class PieModel : ViewModelBase
	{
		string myClass = null;
		public string Class
		{
			get { return myClass; }
			set { myClass = value; InvokePropertyChanged("Class"); }
		}

		double _software = 0;
		public double Software
		{
			get { return _software; }
			set { _software = value; InvokePropertyChanged("Software"); }
		}

		string comment = null;
		public string Comment
		{
			get { return comment; }
			set { comment = value; InvokePropertyChanged("Comment"); }
		}
	}
}
