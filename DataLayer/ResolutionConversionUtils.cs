/*
 * Copies the rectangle out of a character, word, field or table cell and scales it with FromXDoc
 * or ToXDoc. It then returns the result or writes it back onto the field, cell or XDoc object.
 * GetPage finds the page from a document and page index.
 */
using System;
using System.Drawing;
using Galtarix.Cascade.XDoc;
using Galtarix.GALNEREL.Services;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Converts between XDoc coordinates (pixels of the page image) and page coordinates (the page
    /// image at Page.DisplayResolution). Without a page the coordinates are taken as they are.
    /// </summary>
    public static class ResolutionConversionUtils
    {
        public static Rectangle ConvertFromXDocCoordinates(Page page, CscXDocChar xdocChar)
        {
            return FromXDoc(page, new Rectangle(xdocChar.Left, xdocChar.Top, xdocChar.Width, xdocChar.Height));
        }

        /// <summary>
        /// Changes the given word in place and returns the same instance.
        /// </summary>
        public static Word ConvertFromXDocCoordinates(Page page, Word word)
        {
            Rectangle bounds = FromXDoc(page, new Rectangle(word.Left, word.Top, word.Width, word.Height));
            word.Left = bounds.Left;
            word.Top = bounds.Top;
            word.Width = bounds.Width;
            word.Height = bounds.Height;
            return word;
        }

        public static Rectangle ConvertToXDocCoordinates(Page page, Char pageChar)
        {
            return ToXDoc(page, new Rectangle(pageChar.Left, pageChar.Top, pageChar.Width, pageChar.Height));
        }

        /// <summary>
        /// Sets the field's position from its XDoc field; doc may be null.
        /// </summary>
        public static void LoadFromXDocField(Document doc, FieldData field)
        {
            // Reads the position from the XDoc field and overwrites the field's four bounds
            // through SetBounds. UpdateXDocField writes in the other direction.
            CscXDocField xfield = field.XDocField;
            SetBounds(field, FromXDoc(GetPage(doc, field.PageIndex), new Rectangle(xfield.Left, xfield.Top, xfield.Width, xfield.Height)));
        }

        public static void UpdateXDocField(Document doc, FieldData field)
        {
            Rectangle bounds = ToXDoc(GetPage(doc, field.PageIndex), new Rectangle(field.Left, field.Top, field.Width, field.Height));
            CscXDocField xfield = field.XDocField;
            xfield.Left = bounds.Left;
            xfield.Top = bounds.Top;
            xfield.Width = bounds.Width;
            xfield.Height = bounds.Height;
        }

        public static void LoadFromXDocTableCell(Document doc, FieldTableDataCell cell, CscXDocTableCell xcell)
        {
            SetBounds(cell, FromXDoc(GetPage(doc, cell.PageIndex), new Rectangle(xcell.Left, xcell.Top, xcell.Width, xcell.Height)));
        }

        public static void UpdateXDocTableCell(Document doc, FieldTableDataCell cell, CscXDocTableCell xcell)
        {
            Rectangle bounds = ToXDoc(GetPage(doc, cell.PageIndex), new Rectangle(cell.Left, cell.Top, cell.Width, cell.Height));
            xcell.Left = bounds.Left;
            xcell.Top = bounds.Top;
            xcell.Width = bounds.Width;
            xcell.Height = bounds.Height;
        }

        /// <summary>
        /// A null document or a negative page index gives no page, so the rectangle passes through
        /// unscaled.
        /// </summary>
        private static Page GetPage(Document doc, int pageIndex)
        {
            return doc != null && pageIndex >= 0 ? doc.Pages[pageIndex] : null;
        }

        private static Rectangle FromXDoc(Page page, Rectangle bounds)
        {
            // Each factor is the display resolution divided by the page's resolution, with X and Y
            // scaled separately for pages whose two resolutions differ.
            return page == null ? bounds : Scale(bounds, Page.DisplayResolution / page.XResolution, Page.DisplayResolution / page.YResolution);
        }

        private static Rectangle ToXDoc(Page page, Rectangle bounds)
        {
            // Uses the inverse factors of FromXDoc. Because Scale rounds, a round trip can end a
            // pixel away from where it started.
            return page == null ? bounds : Scale(bounds, page.XResolution / Page.DisplayResolution, page.YResolution / Page.DisplayResolution);
        }

        private static Rectangle Scale(Rectangle bounds, float sx, float sy)
        {
            // Scales and rounds the edges, not the size, so the width comes from the rounded
            // edges. With sx = 0.5, Left 3 and Right 10 become 2 and 5, giving width 3. Rounding
            // the scaled width 3.5 would give 4, since Math.Round takes midpoints to the even
            // integer.
            return Rectangle.FromLTRB((int)Math.Round(bounds.Left * sx), (int)Math.Round(bounds.Top * sy),
                (int)Math.Round(bounds.Right * sx), (int)Math.Round(bounds.Bottom * sy));
        }

        /// <summary>
        /// FieldData and FieldTableDataCell both go through this FieldDataBase overload.
        /// </summary>
        private static void SetBounds(FieldDataBase field, Rectangle bounds)
        {
            field.Left = bounds.Left;
            field.Top = bounds.Top;
            field.Width = bounds.Width;
            field.Height = bounds.Height;
        }
    }
}
