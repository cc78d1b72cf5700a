using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.ServiceModel.Web;
using Galtarix.Cascade.Project;
using Galtarix.Cascade.XDoc;
using CscXDocument = Galtarix.Cascade.XDoc.CscXDocument;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Renders page images for the client from the page image files.
    /// </summary>
    public static class Imaging
    {
        /// <summary>
        /// Renders a page at imgW x imgH page units (Page.DisplayResolution) times zoom: thumbnails at
        /// a quarter of that, high resolution at the image's own resolution. Black-and-white images
        /// are scaled without smoothing when handleImagesBitonal is set, so they stay black and white;
        /// colour images are turned grey when colorConversion is set. The bitmap's resolution is the
        /// resolution the page was rendered at.
        /// </summary>
        public static Bitmap GetPageImage(CscXDocument xdoc, int pageIndex, int imgW, int imgH, float zoom, bool handleImagesBitonal, ImageResolution imgRes, bool colorConversion)
        {
            CscCDocPage cdocPage = xdoc.CDoc.Pages[pageIndex];
            Image source = cdocPage.Image;
            float scale = zoom;
            switch (imgRes)
            {
                case ImageResolution.ThumbnailRes:
                    scale *= 0.25f;
                    break;
                case ImageResolution.HiRes:
                    scale *= (float)source.Width / imgW;
                    break;
            }

            bool bitonal = source.PixelFormat == PixelFormat.Format1bppIndexed;
            InterpolationMode interpolation = bitonal && handleImagesBitonal ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBicubic;
            return Render(source, cdocPage, (int)Math.Round(imgW * scale), (int)Math.Round(imgH * scale), interpolation, colorConversion && !bitonal);
        }

        /// <summary>
        /// Burns the masked areas of the page (given in pixels of the page image) into a bitmap from
        /// GetPageImage; its resolution against the image's tells the scale, zoom included.
        /// </summary>
        public static void ApplyMasking(Bitmap bitmap, CscMaskingSettings maskingSettings, int pageIndex, float zoom, float xResolution, float yResolution)
        {
            float sx = bitmap.HorizontalResolution / xResolution;
            float sy = bitmap.VerticalResolution / yResolution;
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                foreach (CscMaskedArea area in maskingSettings.MaskedAreas)
                {
                    if (area.PageIndex == pageIndex)
                    {
                        graphics.FillRectangle(Brushes.Black, area.Left * sx, area.Top * sy, area.Width * sx, area.Height * sy);
                    }
                }
            }
        }

        /// <summary>
        /// Encodes the image as PNG. Within a web request the reply is marked as a PNG the client may
        /// keep for imageExpirationTime seconds.
        /// </summary>
        public static MemoryStream GetImageStream(Image image, int imageExpirationTime)
        {
            MemoryStream stream = new MemoryStream();
            image.Save(stream, ImageFormat.Png);
            stream.Position = 0;

            WebOperationContext context = WebOperationContext.Current;
            if (context != null)
            {
                context.OutgoingResponse.ContentType = "image/png";
                context.OutgoingResponse.Headers[HttpResponseHeader.CacheControl] = "private, max-age=" + imageExpirationTime;
            }
            return stream;
        }

        /// <summary>
        /// The page image at Page.DisplayResolution, so that page coordinates are its pixels.
        /// </summary>
        public static Bitmap GetDisplayImage(CscCDocPage cdocPage)
        {
            Image source = cdocPage.Image;
            int width = (int)Math.Round(source.Width * Page.DisplayResolution / cdocPage.XResolution);
            int height = (int)Math.Round(source.Height * Page.DisplayResolution / cdocPage.YResolution);
            return Render(source, cdocPage, width, height, InterpolationMode.HighQualityBicubic, false);
        }

        /// <summary>
        /// Cuts the field's area (page coordinates) out of a display image; the whole image when the
        /// field has no area on it.
        /// </summary>
        public static Bitmap CreateSnippetImgFromField(FieldData field, Image displayImage)
        {
            Rectangle area = Rectangle.Intersect(new Rectangle(field.Left, field.Top, field.Width, field.Height), new Rectangle(Point.Empty, displayImage.Size));
            if (area.Width <= 0 || area.Height <= 0)
            {
                area = new Rectangle(Point.Empty, displayImage.Size);
            }

            Bitmap snippet = new Bitmap(area.Width, area.Height, PixelFormat.Format24bppRgb);
            using (Graphics graphics = Graphics.FromImage(snippet))
            {
                graphics.DrawImage(displayImage, new Rectangle(Point.Empty, area.Size), area, System.Drawing.GraphicsUnit.Pixel);
            }
            return snippet;
        }

        private static Bitmap Render(Image source, CscCDocPage cdocPage, int width, int height, InterpolationMode interpolation, bool grey)
        {
            width = Math.Max(width, 1);
            height = Math.Max(height, 1);
            Bitmap result = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            result.SetResolution(cdocPage.XResolution * width / source.Width, cdocPage.YResolution * height / source.Height);
            using (Graphics graphics = Graphics.FromImage(result))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                if (grey)
                {
                    attributes.SetColorMatrix(new ColorMatrix(new[]
                    {
                        new[] { 0.299f, 0.299f, 0.299f, 0f, 0f },
                        new[] { 0.587f, 0.587f, 0.587f, 0f, 0f },
                        new[] { 0.114f, 0.114f, 0.114f, 0f, 0f },
                        new[] { 0f, 0f, 0f, 1f, 0f },
                        new[] { 0f, 0f, 0f, 0f, 1f }
                    }));
                }
                graphics.InterpolationMode = interpolation;
                graphics.PixelOffsetMode = PixelOffsetMode.Half;
                graphics.DrawImage(source, new Rectangle(0, 0, width, height), 0, 0, source.Width, source.Height, System.Drawing.GraphicsUnit.Pixel, attributes);
            }
            return result;
        }
    }
}
