// Stand-in for Silverlight's controls, input, imaging and navigation types on Windows Phone 7.1:
// they keep the state the app sets and raise the events the phone's taps cause.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    public class DataTemplate
    {
        internal XElement Xaml { get; set; }
    }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Media
{
    public class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        internal long Length { get; private set; }
        /// <summary>
        /// Only the byte count is kept and nothing is decoded, whereas Silverlight's BitmapImage
        /// decodes the stream into an image.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            MemoryStream data = new MemoryStream();
            streamSource.CopyTo(data);
            Length = data.Length;
        }
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement { }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        internal string TextBinding { get; set; }
    }

    public class Button : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;
        internal void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class HyperlinkButton : Button { }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public event EventHandler<MouseButtonEventArgs> MouseLeftButtonDown;
        internal void OnMouseLeftButtonDown() => MouseLeftButtonDown?.Invoke(this, new MouseButtonEventArgs());
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class ListBox : Control
    {
        IEnumerable itemsSource;
        int selectedIndex = -1;
        public DataTemplate ItemTemplate { get; set; }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        //新的 ItemsSource 清除选择
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set { itemsSource = value; SelectedIndex = -1; }
        }

        public object SelectedItem
        {
            get { return selectedIndex < 0 ? null : itemsSource.Cast<object>().ElementAt(selectedIndex); }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (selectedIndex == value) return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }
    }
}
