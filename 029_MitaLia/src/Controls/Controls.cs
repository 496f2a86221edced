using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MitaLia
{
    /// <summary>A button that shows its Text as a link.</summary>
    public class LinkButton : Button
    {
        public LinkButton()
        {
            Cursor = Cursors.Hand;
            Background = Brushes.Transparent;
            BorderThickness = new Thickness(0);
        }

        public string Text
        {
            get { return Content as string; }
            set { Content = value; }
        }
    }

    /// <summary>The busy sign over a view that is being built.</summary>
    public class Loading : UserControl
    {
        public Loading()
        {
            Content = new ProgressBar { IsIndeterminate = true, Width = 200, Height = 6, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            Background = Brushes.White;
        }
    }

    /// <summary>An update's importance mark, with the importance as its tool tip.</summary>
    public class ToolTipCommon : UserControl
    {
        public ToolTipCommon()
        {
            TextBlock mark = new TextBlock { Text = "!", FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 4, 0) };
            mark.SetBinding(ToolTipProperty, "ImportanceTooptip");
            Content = mark;
        }
    }

    /// <summary>
    /// Shows its content in a box over a darkened window; a click beside the box or Escape raises
    /// Closed.
    /// </summary>
    public class Overlay : ContentControl
    {
        public event RoutedEventHandler Closed;

        public Overlay()
        {
            FrameworkElementFactory backdrop = new FrameworkElementFactory(typeof(Border));
            backdrop.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
            backdrop.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler((sender, e) => Closed?.Invoke(this, e)));
            FrameworkElementFactory box = new FrameworkElementFactory(typeof(Border));
            box.SetValue(Border.BackgroundProperty, Brushes.White);
            box.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            box.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            box.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(backdrop);
            grid.AppendChild(box);
            Template = new ControlTemplate(typeof(Overlay)) { VisualTree = grid };
            KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                    Closed?.Invoke(this, e);
            };
        }
    }
}
