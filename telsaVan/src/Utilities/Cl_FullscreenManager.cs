/*
 * Keeps one shared fullscreen flag, which starts as false, and raises PropertyChanged only when
 * the flag really changes, so views bound to it can update. Callers usually reach it through
 * Instance, which returns the static object created when the type is first used.
 */
using System.ComponentModel;

namespace telsaVan.Utilities
{
    public class Cl_FullscreenManager : INotifyPropertyChanged
    {
        private bool vrcFullscreenMode;
        private static Cl_FullscreenManager vrcInstance = new Cl_FullscreenManager();
        
        public Cl_FullscreenManager()
        {
            vrcFullscreenMode = false;
        }
        

        public bool FullscreenMode
        {
            get { return vrcFullscreenMode; }
            set 
            {
                // Assigning the current value again is ignored, so listeners are not notified
                // twice for the same state.
                if (vrcFullscreenMode != value)
                {
                    vrcFullscreenMode = value;
                    OnPropertyChanged("FullscreenMode");
                }
                

            }
        }

        public static Cl_FullscreenManager Instance
        {
            get 
            {
                if (vrcInstance == null)
                {
                    return vrcInstance = new Cl_FullscreenManager();
                }
                return vrcInstance;
            }

        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied into a local first, so a listener that unsubscribes between
            // the null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler vrpPropertyChanged = PropertyChanged;
            if (vrpPropertyChanged != null)
            {
                vrpPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
