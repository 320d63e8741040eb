// Stand-in for DevExpress reporting (DevExpress.XtraReports.UI, DevExpress.XtraPrinting.ImageSizeMode,
// DevExpress.Xpf.Printing.ReportPrintTool): a renderer, so the report only holds its settings, bands and pictures;
// the preview dialog is a plain window showing the pictures of the report's bands.
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraPrinting
{
    public enum ImageSizeMode
    {
        Normal,
        StretchImage,
        AutoSize,
        ZoomImage
    }
}

namespace DevExpress.XtraReports.UI
{
    [Flags]
    public enum VerticalAnchorStyles
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Both = Top | Bottom
    }

    public abstract class XRControl
    {
        public System.Drawing.Point Location { get; set; }
        public System.Drawing.Size Size { get; set; }
        public VerticalAnchorStyles AnchorVertical { get; set; }
    }

    public class XRPictureBox : XRControl
    {
        public System.Drawing.Image Image { get; set; }
        public ImageSizeMode Sizing { get; set; }
    }

    public abstract class Band
    {
        protected Band()
        {
            Controls = new List<XRControl>();
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public List<XRControl> Controls { get; private set; }
    }

    public class DetailBand : Band
    {
    }

    public class PageHeaderBand : Band
    {
    }

    public class PageFooterBand : Band
    {
    }

    public class XtraReport
    {
        public XtraReport()
        {
            Margins = new Margins(100, 100, 100, 100);
            Bands = new List<Band>();
        }

        public bool Landscape { get; set; }
        public Margins Margins { get; set; }
        public List<Band> Bands { get; private set; }

        /// <summary>
        /// The stand-in lays out no pages; the preview shows the bands' pictures as they are.
        /// </summary>
        public void CreateDocument(bool buildPagesInBackground)
        {
        }
    }
}

namespace DevExpress.Xpf.Printing
{
    public class ReportPrintTool
    {
        public ReportPrintTool(XtraReport report)
        {
            Report = report;
        }

        public XtraReport Report { get; private set; }

        /// <summary>
        /// DevExpress opens a preview of the laid-out report pages. This stub instead stacks the
        /// images of the report's picture boxes at their own pixel size, ignoring margins,
        /// orientation, band sizes, control positions and sizing modes.
        /// </summary>
        public bool? ShowPreviewDialog()
        {
            var pages = new StackPanel();
            foreach (var picture in Report.Bands.SelectMany(b => b.Controls).OfType<XRPictureBox>().Where(p => p.Image != null))
            {
                pages.Children.Add(new Image { Source = ToBitmapSource(picture.Image), Stretch = System.Windows.Media.Stretch.None });
            }
            var window = new Window
            {
                Title = "Print Preview",
                Width = 900,
                Height = 700,
                Content = new ScrollViewer { Content = pages, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto },
                Owner = Application.Current == null ? null : Application.Current.MainWindow
            };
            return window.ShowDialog();
        }

        private static BitmapSource ToBitmapSource(System.Drawing.Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                return bitmap;
            }
        }
    }
}
