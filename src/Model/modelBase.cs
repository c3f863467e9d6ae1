using System.ComponentModel;

namespace SoldaNia.Model
{
    /// <summary>
    /// Base of the model classes: tells the bound views that a property has changed
    /// </summary>
    class modelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
