// Stand-in for the outside WPF sample colour picker control (assembly ColorPicker, namespace
// Microsoft.Samples.CustomControls) that ColorChooser.xaml names. It offers what the program uses:
// a SelectedColor dependency property and a SelectedColorChanged routed event with the old and new
// colour, picked here with plain red, green, blue and alpha sliders over a preview swatch.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Samples.CustomControls
{
    public class ColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorPropertyChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));

        private readonly Slider[] sliders = new Slider[4];
        private readonly Rectangle swatch = new Rectangle();
        private bool updatingSliders;

        public ColorPicker()
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            string[] names = { "Red", "Green", "Blue", "Alpha" };
            for (int i = 0; i < sliders.Length; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                TextBlock label = new TextBlock { Text = names[i], Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };
                Grid.SetRow(label, i);
                grid.Children.Add(label);

                sliders[i] = new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1, Margin = new Thickness(4), AutoToolTipPlacement = System.Windows.Controls.Primitives.AutoToolTipPlacement.TopLeft };
                sliders[i].ValueChanged += OnSliderValueChanged;
                Grid.SetRow(sliders[i], i);
                Grid.SetColumn(sliders[i], 1);
                grid.Children.Add(sliders[i]);
            }

            grid.RowDefinitions.Add(new RowDefinition());
            swatch.Margin = new Thickness(4);
            swatch.Stroke = Brushes.Black;
            swatch.MinHeight = 40;
            Grid.SetRow(swatch, sliders.Length);
            Grid.SetColumnSpan(swatch, 2);
            grid.Children.Add(swatch);
            Content = grid;

            ShowColor(SelectedColor);
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        private static void OnSelectedColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            picker.ShowColor((Color)e.NewValue);
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, SelectedColorChangedEvent));
        }

        private void ShowColor(Color color)
        {
            updatingSliders = true;
            sliders[0].Value = color.R;
            sliders[1].Value = color.G;
            sliders[2].Value = color.B;
            sliders[3].Value = color.A;
            updatingSliders = false;
            swatch.Fill = new SolidColorBrush(color);
        }

        private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!updatingSliders)
            {
                SelectedColor = Color.FromArgb((byte)sliders[3].Value, (byte)sliders[0].Value, (byte)sliders[1].Value, (byte)sliders[2].Value);
            }
        }
    }
}
