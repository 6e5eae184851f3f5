using System.ComponentModel;

namespace AllaVik
{
    /// <summary>
    /// notifies subscribers when shutdown must be prevented because a firmware update is running.
    /// </summary>
    class PreventShutdownChanged:INotifyPropertyChanged
    {
        private static PreventShutdownChanged INSTANCE = null;
        
        public static PreventShutdownChanged getInstance()
        {
            if (INSTANCE == null)
            {
                INSTANCE = new PreventShutdownChanged();
            }
            return INSTANCE;
        }


        private bool _preventShutdown=false;
        public bool PreventShutdown
        {
            get { return _preventShutdown; }
            set 
            { 
                // Notifies subscribers on every set, even when the value does not change.
                _preventShutdown = value;
                OnPropertyChanged("PreventShutdown");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler hdl = PropertyChanged;
            if (hdl != null)
            {
                // Only invoke the event if there are subscribers.
                hdl(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
