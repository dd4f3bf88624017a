/*
 * Drives a loading screen from a Status object. Each state change recolors the first stop of a
 * one-stop gradient and re-notifies GradientStops, and each message change re-notifies
 * StatusMessage. The constructor subscribes to both events before setting the initial state and
 * message, so those first values also reach the view.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using SwiftUIX.Model;
using SwiftUIX.Enums;
using SwiftHub.Models;

namespace SwiftHub.ViewModel.Gradients;

public class CheckingStageViewModel: BaseViewModel
{
    private BackgroundWorker _worker;
    
    private Status _status;
    
    private bool _isWork = false;
    
    /// <summary>
    /// The state handler always writes index 0, so this collection must keep at least one stop; an
    /// empty replacement would make the next state change throw.
    /// </summary>
    private ObservableCollection<GradientStop> _gradientStops = new ObservableCollection<GradientStop>()
    {
        new GradientStop(){Color = Colors.Violet, Offset = 0}
    };

    public CheckingStageViewModel()
    {
        _status = new Status();
        _status.OnMessageUpdate += value =>
        {
            Update(nameof(StatusMessage));
        };
        _status.OnStateUpdate += value =>
        {
            // Success turns green, Error red and Warning yellow, while None and unknown values
            // return to the starting violet.
            switch (value)
            {
               case Enums.EStatus.None:
                   _gradientStops[0].Color = Colors.Violet;
                   break;
               case Enums.EStatus.Success:
                   _gradientStops[0].Color = Colors.Green;
                   break;
               case Enums.EStatus.Error:
                   _gradientStops[0].Color = Colors.Red;
                   break;
               case Enums.EStatus.Warning:
                   _gradientStops[0].Color = Colors.Yellow;
                   break;
               default:
                   _gradientStops[0].Color = Colors.Violet;
                   break;
            }
            
            // Changing a stop's Color does not notify the collection itself, so the property is
            // re-raised for the converter to rebuild the stops.
            Update(nameof(GradientStops));
        };
        // The initial Success state paints the stop green while the loading text is shown.
        _status.State = Enums.EStatus.Success;
        _status.Message = "Загрузка...";
    }
    
    public ObservableCollection<GradientStop> GradientStops
    {
        get => _gradientStops;
        set
        {
            _gradientStops = value;
            Update(nameof(GradientStops));
        }
    }
    
    public string StatusMessage
    {
        // The text lives only in the Status object, so this property has no backing field of its
        // own.
        get => _status.Message;
        set
        {
            _status.Message = value;
            Update(nameof(StatusMessage));
        }
    }
}
