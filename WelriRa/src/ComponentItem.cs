/*
 * Wraps a Component with its depth in a tree so a list can show it as an indented row, whose text
 * turns red when the component's settings are invalid. Callers invoke UpdateTag after a change so
 * that bound views re-read both Tag and TagBrush.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Media;

namespace WelriRa
{
    [Obfuscation(Exclude = true)]
    class ComponentItem : INotifyPropertyChanged
    {
        private Component component;
        private int depth;
        public ComponentItem(Component component, int depth)
        {
            this.component = component;
            this.depth = depth;
        }

        public Component Component { get { return this.component; } set { this.component = value; } }
        public int Depth { get { return this.depth; } set { this.depth = value; } }
        public string Tag
        {
            get
            {
                // Indents two spaces per depth level, so depth 3 puts six spaces before the
                // component's tag.
                return new string(' ', depth * 2) + component.Tag;
            }
        }
        public Brush TagBrush
        {
            get
            {
                if (!this.Component.HasValidSettings)
                    return Brushes.Red;

                return Brushes.Black;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// Tag and TagBrush are computed on each read, so raising these two notifications is enough
        /// to refresh the row.
        /// </summary>
        public void UpdateTag()
        {
            OnPropertyChanged("Tag");
            OnPropertyChanged("TagBrush");
        }
    }
}
