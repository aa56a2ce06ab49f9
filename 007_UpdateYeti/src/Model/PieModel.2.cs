/*
 * A bindable item with a class label, a numeric Software value and a comment. Each setter stores
 * its value and raises a property-changed notification through ViewModelBase on every assignment,
 * even when the value has not changed.
 */
using System;

namespace UpdateYeti.Model
{
    public class PieModel : AlbeLix.Models.Bases.ViewModelBase
    {
        private string myClass;
        public string Class
        {
            get { return myClass; }
            set
            {
                myClass = value;
                InvokePropertyChanged("Class");
            }
        }

        private Double _software;
        public Double Software
        {
            get { return _software; }
            set
            {
                _software = value;
                InvokePropertyChanged("Software");
            }
        }
        private string comment;
        public string Comment
        {
            get { return comment; }
            set
            {
                comment = value;
                InvokePropertyChanged("Comment");
            }
        }
    }
}
