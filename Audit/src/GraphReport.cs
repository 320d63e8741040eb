/*
 * Builds a landscape report with 1-unit margins whose detail band holds a single picture decoded
 * from the given stream.
 */
using DevExpress.XtraReports.UI;
using System.Drawing;
using System.IO;
using DevExpress.XtraPrinting;

namespace Audit
{
    class GraphReport : XtraReport
    {
        private readonly DetailBand Detail;
        private readonly PageHeaderBand PageHeader;
        private readonly PageFooterBand PageFooter;
        private readonly XRPictureBox Picture;

        public GraphReport(Stream s)
        {
            Landscape = true;
            Detail = new DetailBand();
            PageHeader = new PageHeaderBand();
            PageFooter = new PageFooterBand();

            
            Margins.Left = 1;
            Margins.Right = 1;
            Margins.Top = 1;
            Margins.Bottom = 1;

            Bands.AddRange(new Band[] { Detail, PageHeader, PageFooter });

            Picture = new XRPictureBox();

            // The stream is read here and the decoded image is copied into a new Bitmap, so s must
            // be positioned at the image data; the decoded image is then released.
            Bitmap image;
            using (var decoded = Image.FromStream(s, false, false))
                image = new Bitmap(decoded);
            
            Picture.Location = new Point(10, 10);
            Picture.Size = new Size(Detail.Width, Detail.Height);
            // AutoSize makes the picture box take the image's own size, replacing the band-sized
            // Size set above.
            Picture.Sizing = ImageSizeMode.AutoSize;
            
            Picture.Image = image;
            Detail.Controls.Add(Picture);
            Picture.AnchorVertical =
        (DevExpress.XtraReports.UI.VerticalAnchorStyles.Bottom | DevExpress.XtraReports.UI.VerticalAnchorStyles.Top);
        }


    }
}
