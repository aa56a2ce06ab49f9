using AlbeLix.Models.Bases;

namespace AlbeLix.Models
{
    /// <summary>
    /// One text that a view can show and edit, such as an entry of a list of folders.
    /// </summary>
    public class ChangeableStringModel : ViewModelBase
    {
        private string _value;

        public ChangeableStringModel(string value)
        {
            _value = value;
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                InvokePropertyChanged();
            }
        }
    }
}
