/*
 * Holds one validation step for a WPF view: its type, name and the Action to run, plus state the
 * view shows. Icon, IsActive, IsCompleted and StatusColor raise PropertyChanged on every set, even
 * when the value is unchanged, so bound controls refresh; ValidationType, Name and Action raise
 * nothing, so changes to them after binding are not shown.
 */
namespace SwiftEncryption.Models
{
    using SwiftEncryption.Enums;
    using System;
    using System.ComponentModel;
    using System.Windows.Media;

    public class ValidationStep : INotifyPropertyChanged
    {
        public ValidationStepType ValidationType { get; set; }
        public string Name { get; set; }
        public Action Action { get; set; }

        private string _icon;
        public string Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                Update("Icon");
            }
        }

        private bool _isActive = false;
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                Update("IsActive");
            }
        }

        private bool _isCompleted = false;
        public bool IsCompleted
        {
            get { return _isCompleted; }
            set
            {
                _isCompleted = value;
                Update("IsCompleted");
            }
        }

        private Brush _statusColor;
        public Brush StatusColor
        {
            get { return _statusColor; }
            set
            {
                _statusColor = value;
                Update("StatusColor");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters pass the property name as a literal, which must match the property exactly or
        /// bound controls will not update.
        /// </summary>
        void Update(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
