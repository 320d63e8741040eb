// Stand-in for DevExpress WPF charts (DevExpress.Xpf.Charts) and DevExpress.XtraPrinting.ImageExportOptions: a
// renderer, so the chart draws nothing; it holds its diagram, series, axes, lines, strips, legend and data sources
// as given, and ExportToImage writes the control's own look as a bitmap.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraPrinting
{
    public class ImageExportOptions
    {
        public ImageExportOptions(System.Drawing.Imaging.ImageFormat format)
        {
            Format = format;
        }

        public System.Drawing.Imaging.ImageFormat Format { get; set; }
    }
}

namespace DevExpress.Xpf.Charts
{
    public enum HorizontalPosition
    {
        Left,
        LeftOutside,
        Center,
        Right,
        RightOutside
    }

    public enum DataFilterCondition
    {
        Equal,
        NotEqual
    }

    public enum XYDiagram2DZoomEventType
    {
        ZoomIn,
        ZoomOut,
        Cleared
    }

    public enum XYDiagram2DScrollEventType
    {
        Scrolled,
        Cleared
    }

    public class ChartControl : Control
    {
        public Diagram Diagram { get; set; }
        public Legend Legend { get; set; }
        public object DataSource { get; set; }

        /// <summary>
        /// The stand-in draws no points, so there is nothing to re-read.
        /// </summary>
        public void UpdateData()
        {
        }

        /// <summary>
        /// Writes what the control shows at its current size (nothing when it has not been laid out), and leaves the
        /// stream at the start of the image so that it can be read back.
        /// </summary>
        public void ExportToImage(Stream stream, ImageExportOptions options)
        {
            if (ActualWidth < 1 || ActualHeight < 1)
            {
                return;
            }
            var bitmap = new RenderTargetBitmap((int)Math.Round(ActualWidth), (int)Math.Round(ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            BitmapEncoder encoder;
            // Any format other than PNG or JPEG, such as GIF or TIFF, is written as BMP by this
            // stub, whereas DevExpress writes the format requested.
            if (System.Drawing.Imaging.ImageFormat.Png.Equals(options.Format))
            {
                encoder = new PngBitmapEncoder();
            }
            else if (System.Drawing.Imaging.ImageFormat.Jpeg.Equals(options.Format))
            {
                encoder = new JpegBitmapEncoder();
            }
            else
            {
                encoder = new BmpBitmapEncoder();
            }
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            long start = stream.Position;
            encoder.Save(stream);
            stream.Position = start;
        }
    }

    public class Legend : Control
    {
        public HorizontalPosition HorizontalPosition { get; set; }
    }

    public abstract class Diagram
    {
        protected Diagram()
        {
            Series = new ObservableCollection<Series>();
        }

        public ObservableCollection<Series> Series { get; private set; }
    }

    public class Range
    {
        public Range(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; private set; }
        public double Max { get; private set; }
    }

    /// <summary>
    /// The part of an axis that is shown: automatic, or the range last set.
    /// </summary>
    public class VisualRange
    {
        public bool Auto { get; private set; } = true;
        public double MinValue { get; private set; }
        public double MaxValue { get; private set; }

        public void SetMinMaxValues(double min, double max)
        {
            MinValue = min;
            MaxValue = max;
            Auto = false;
        }

        public void SetAuto()
        {
            Auto = true;
        }
    }

    public class Axis2D
    {
        public Axis2D()
        {
            VisualRange = new VisualRange();
            ConstantLinesInFront = new ObservableCollection<ConstantLine>();
            Strips = new ObservableCollection<Strip>();
        }

        public AxisTitle Title { get; set; }
        public Visibility Visibility { get; set; }
        public VisualRange VisualRange { get; private set; }

        /// <summary>
        /// Returns the very object in VisualRange, so while Auto is on, MinValue and MaxValue stay
        /// 0 or the last range set. DevExpress instead reports the range actually shown, computed
        /// from the data.
        /// </summary>
        public VisualRange ActualVisualRange
        {
            get { return VisualRange; }
        }

        public ObservableCollection<ConstantLine> ConstantLinesInFront { get; private set; }
        public ObservableCollection<Strip> Strips { get; private set; }
    }

    public class AxisX2D : Axis2D
    {
    }

    public class AxisY2D : Axis2D
    {
    }

    public class SecondaryAxisY2D : AxisY2D
    {
    }

    public class XYDiagram2DZoomEventArgs : RoutedEventArgs
    {
        public XYDiagram2DZoomEventArgs(XYDiagram2DZoomEventType type, Range oldXRange, Range oldYRange)
        {
            Type = type;
            OldXRange = oldXRange;
            OldYRange = oldYRange;
        }

        public XYDiagram2DZoomEventType Type { get; private set; }
        public Range OldXRange { get; private set; }
        public Range OldYRange { get; private set; }
    }

    public class XYDiagram2DScrollEventArgs : RoutedEventArgs
    {
        public XYDiagram2DScrollEventArgs(XYDiagram2DScrollEventType type, Range oldXRange, Range oldYRange)
        {
            Type = type;
            OldXRange = oldXRange;
            OldYRange = oldYRange;
        }

        public XYDiagram2DScrollEventType Type { get; private set; }
        public Range OldXRange { get; private set; }
        public Range OldYRange { get; private set; }
    }

    /// <summary>
    /// A two-axis diagram. The stand-in has no zoom or scroll gestures, so Zoom and Scroll are never raised.
    /// </summary>
    public class XYDiagram2D : Diagram
    {
        public XYDiagram2D()
        {
            ActualAxisX = new AxisX2D();
            ActualAxisY = new AxisY2D();
            SecondaryAxesY = new ObservableCollection<SecondaryAxisY2D>();
            EnableAxisXNavigation = true;
            EnableAxisYNavigation = true;
        }

        public event EventHandler<XYDiagram2DZoomEventArgs> Zoom;
        public event EventHandler<XYDiagram2DScrollEventArgs> Scroll;

        public AxisX2D ActualAxisX { get; private set; }
        public AxisY2D ActualAxisY { get; private set; }
        public ObservableCollection<SecondaryAxisY2D> SecondaryAxesY { get; private set; }
        public bool EnableAxisXNavigation { get; set; }
        public bool EnableAxisYNavigation { get; set; }
    }

    /// <summary>
    /// A condition on a data member of the series' points (held, not applied: no points are drawn).
    /// </summary>
    public class DataFilter
    {
        public DataFilter(string columnName, string dataType, DataFilterCondition condition, object value)
        {
            ColumnName = columnName;
            DataType = dataType;
            Condition = condition;
            Value = value;
        }

        public string ColumnName { get; private set; }
        public string DataType { get; private set; }
        public DataFilterCondition Condition { get; private set; }
        public object Value { get; private set; }
    }

    public abstract class Series
    {
        protected Series()
        {
            DataFilters = new List<DataFilter>();
            Visible = true;
            ShowInLegend = true;
        }

        public string DisplayName { get; set; }
        public List<DataFilter> DataFilters { get; private set; }
        public bool Visible { get; set; }
        public bool ShowInLegend { get; set; }
        public string ArgumentDataMember { get; set; }
        public object DataSource { get; set; }
        public string CrosshairLabelPattern { get; set; }
    }

    public class LineSeries2D : Series
    {
    }

    public class PointSeries2D : Series
    {
    }

    public class AxisTitle
    {
        public object Content { get; set; }
    }

    public class ConstantLineTitle
    {
        public object Content { get; set; }
    }

    public class ConstantLine
    {
        public ConstantLine()
        {
            Title = new ConstantLineTitle();
            Visible = true;
        }

        public object Value { get; set; }
        public ConstantLineTitle Title { get; set; }
        public bool Visible { get; set; }
    }

    public class Strip
    {
        public Strip()
        {
            Visible = true;
        }

        public object MinLimit { get; set; }
        public object MaxLimit { get; set; }
        public bool Visible { get; set; }
    }
}
