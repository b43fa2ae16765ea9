using System.ComponentModel;

namespace Fennovan.JalsaVel.ViewModels
{
    /// <summary>
    /// Base of the view models: change notification for the bindings, and the locator that made
    /// the view model, through which it reaches the others.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private readonly ViewModelLocator m_locator;

        public event PropertyChangedEventHandler PropertyChanged;

        protected ViewModelBase(ViewModelLocator locator)
        {
            m_locator = locator;
        }

        protected ViewModelLocator Locator
        {
            get { return m_locator; }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
