/*
 * Editable threshold row that exposes a name, a count and an over/under choice for binding, plus
 * text derived from them. Selecting a combo entry sets OverUnder, whose change reads the element's
 * Tag and sets IsOver, which in turn raises notifications for Direction and Description. Threshold
 * changes refresh Description too. Every setter goes through SetProperty, so assigning an equal
 * value raises nothing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using OCCommon.Extensions;


namespace OCApplication.Controls
{
    /// <summary>
    /// Interaction logic for ThresholdItemControl.xaml
    /// </summary>
    public partial class ThresholdItemControl : UserControl, INotifyPropertyChanged
    {
        bool _isOver;
        string _thresholdName;
        int _threshold;
        object _overUnder;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Direction
        {
            get => IsOver ? "Over" : "Under";
        }

        public string Description
        {
            // For IsOver true and Threshold 50 this yields "Occupancy > 50".
            get => $"Occupancy {(IsOver ? ">" : "<")} {Threshold}";
        }

 

        public ThresholdItemControl()
        {
            this.InitializeComponent();
            // InitializeComponent must run first so the combo exists; the first item becomes the
            // default, and if its Tag is a string it decides the starting IsOver.
            OverUnder = overUnderCombo.Items[0];
        }

        public ThresholdItemControl(ThresholdItemControl other) : this()
        {
            IsOver = other.IsOver;
            ThresholdName = other.ThresholdName;
            Threshold = other.Threshold;
            // Copies the other row's values, then reselects the combo item matching IsOver; the
            // OverUnder setter then reapplies that item's Tag to IsOver.
            OverUnder = IsOver ? overUnderCombo.Items[0] : overUnderCombo.Items[1];
        }
      
        public bool IsValid
        {
            // A threshold of 0 or below is invalid whatever the name; no change event is raised
            // for this property.
            get => Threshold > 0 && ThresholdName.IsValid();
        }

        public bool IsOver
        {
            get => _isOver;
            set
            {
                SetProperty(ref _isOver, value, () => IsOverPropertyChanged());
            }
        }

        public string ThresholdName
        {
            get => _thresholdName;
            set => SetProperty(ref _thresholdName, value);
        }

        public int Threshold
        {
            get => _threshold;
            set => SetProperty(ref _threshold, value, () => RaisePropertyChanged(nameof(Description)));
        }

        public object OverUnder
        {
            get => _overUnder;

            set => SetProperty(ref _overUnder, value, () => UpdateIsOver());
        }

        void UpdateIsOver()
        {
            // Elements without a string Tag leave IsOver unchanged; only the exact lowercase
            // "over" sets it true, and any other string sets it false.
            if (OverUnder is FrameworkElement element &&
                element.Tag is string tag)
            {
                IsOver = tag == "over";
            }
        }

        void IsOverPropertyChanged()
        {
            RaisePropertyChanged(nameof(Direction));
            RaisePropertyChanged(nameof(Description));
        }

        bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            // The callback runs before this property's own notification, so for OverUnder the
            // IsOver, Direction and Description events fire before OverUnder's.
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }

        // NOTE: Leave out the propertyName parameter value when calling this method, it is supplied by the compiler automatically.
        void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
