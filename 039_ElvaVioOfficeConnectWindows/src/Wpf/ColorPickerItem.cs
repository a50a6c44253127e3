namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// One color offered by a <see cref="ColorPicker"/>: its display name, the color itself and
    /// the value that the caller associates with it.
    /// </summary>
    public class ColorPickerItem : INotifyPropertyChanged
    {
        private bool selected;

        public ColorPickerItem(string name, System.Drawing.Color color, object value)
        {
            Name = name;
            Color = color;
            Value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }

        public System.Drawing.Color Color { get; }

        public object Value { get; }

        public bool Selected
        {
            get => selected;
            set
            {
                if (selected != value)
                {
                    selected = value;
                    OnPropertyChanged();
                }
            }
        }

        public override string ToString() => Name;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
