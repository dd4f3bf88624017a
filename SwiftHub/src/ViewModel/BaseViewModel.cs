/*
 * Base class for view models that raises PropertyChanged on request.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SwiftHub.ViewModel
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no argument, CallerMemberName fills in the calling member's name, e.g. a call from
        /// a Title setter raises Title.
        /// </summary>
        public void Update([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
