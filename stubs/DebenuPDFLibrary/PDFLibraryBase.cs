// Stand-in for the Debenu Quick PDF Library (native Windows DLL): the members this project calls,
// written from its IPDFLibrary interface. PDF edits are done by PDFsharp; page images, page text
// and embedded images come from poppler-utils (pdftoppm, pdftotext, pdfimages).
//
// Conventions: documents, fonts, images, image lists and captured pages get ids from 1 up; a
// status result is 1 for success and 0 for failure (no document, no page, unreadable file ...).
// A new instance holds one blank A4 document. Pages are numbered from 1. Coordinates are points
// in the page's own (unrotated) box, measured from the corner SetOrigin chose (0 bottom left, the
// default, 1 top left, 2 top right, 3 bottom right).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace DebenuPDFLibrary
{
    public abstract class PDFLibraryBase : IDisposable
    {
        private sealed class Document
        {
            public PdfDocument Pdf;
            public int Page = 1;
            public int Origin;
            public XGraphics Graphics;
            /// <summary>Content stream after which the next drawing goes; 0 means at the end.</summary>
            public int StreamAfter;
        }

        private sealed class Image
        {
            public byte[] Data;
            public XImage XImage;
        }

        private sealed class CapturedPage
        {
            /// <summary>The page's content as it stands in its box, without the display rotation.</summary>
            public XPdfForm Form;
            public int Rotation;
        }

        private sealed class ListedImage
        {
            public byte[] Data;
            public string Format;
            public int Width, Height, Components, BitsPerComponent;
            public double XPpi, YPpi;
        }

        private readonly SortedDictionary<int, Document> _documents = new SortedDictionary<int, Document>();
        private readonly Dictionary<int, XFont> _fonts = new Dictionary<int, XFont>();
        private readonly Dictionary<int, Image> _images = new Dictionary<int, Image>();
        private readonly Dictionary<int, List<ListedImage>> _imageLists = new Dictionary<int, List<ListedImage>>();
        private readonly Dictionary<int, CapturedPage> _capturedPages = new Dictionary<int, CapturedPage>();
        private int _lastId;
        private int _selected;
        private int _font;
        private int _image;
        private double _textSize = 12;
        private XColor _textColor = XColors.Black;
        private int _textAlign;

        static PDFLibraryBase()
        {
            if (GlobalFontSettings.FontResolver == null && Environment.OSVersion.Platform == PlatformID.Unix)
                GlobalFontSettings.FontResolver = new FontConfigResolver();
        }

        protected PDFLibraryBase()
        {
            var blank = new PdfDocument();
            blank.AddPage().Size = PdfSharp.PageSize.A4;
            AddDocument(blank);
        }

        #region Documents

        public int LoadFromFile(string FileName, string Password = "")
        {
            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(FileName);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return 0;
            }
            return LoadFromString(bytes, Password);
        }

        /// <summary>The document is read into memory (its file can be overwritten while it is open) and selected.</summary>
        public int LoadFromString(byte[] Source, string Password = "")
        {
            var pdf = Open(Source, Password, PdfDocumentOpenMode.Modify);
            if (pdf == null) return 0;
            AddDocument(pdf);
            return 1;
        }

        public int SelectedDocument()
        {
            return _selected;
        }

        public int SelectDocument(int DocumentID)
        {
            if (!_documents.ContainsKey(DocumentID)) return 0;
            _selected = DocumentID;
            return 1;
        }

        public int RemoveDocument(int DocumentID)
        {
            if (!_documents.TryGetValue(DocumentID, out var doc)) return 0;
            doc.Graphics?.Dispose();
            _documents.Remove(DocumentID);
            if (_selected == DocumentID) _selected = _documents.Keys.FirstOrDefault();
            return 1;
        }

        public int DocumentCount()
        {
            return _documents.Count;
        }

        /// <summary>Index from 1, in the order the documents came in.</summary>
        public int GetDocumentID(int Index)
        {
            return Index >= 1 && Index <= _documents.Count ? _documents.Keys.ElementAt(Index - 1) : 0;
        }

        /// <summary>Appends the pages of the given document to the selected one; the given one stays.</summary>
        public int MergeDocument(int DocumentID)
        {
            var doc = Current;
            if (doc == null || DocumentID == _selected || !_documents.TryGetValue(DocumentID, out var other) || other.Pdf.PageCount == 0) return 0;
            var source = Open(Snapshot(other), "", PdfDocumentOpenMode.Import);
            if (source == null) return 0;
            CloseGraphics(doc);
            foreach (var page in source.Pages.Cast<PdfPage>().ToList())
                doc.Pdf.AddPage(page);
            return 1;
        }

        public int SaveToFile(string FileName)
        {
            var doc = Current;
            if (doc == null || doc.Pdf.PageCount == 0) return 0;
            try
            {
                File.WriteAllBytes(FileName, Snapshot(doc));
                return 1;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Writes the pages named in RangeList ("1,3-5") of the input file to the output file; the
        /// open documents are not touched.
        /// </summary>
        public int ExtractFilePagesEx(string InputFileName, string Password, string OutputFileName, string RangeList, int Options)
        {
            try
            {
                var source = Open(File.ReadAllBytes(InputFileName), Password, PdfDocumentOpenMode.Import);
                if (source == null) return 0;
                var pages = ParseRanges(RangeList, source.PageCount);
                if (pages.Count == 0) return 0;
                using (var target = new PdfDocument())
                {
                    foreach (var number in pages)
                        target.AddPage(source.Pages[number - 1]);
                    target.Save(OutputFileName);
                }
                return 1;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException || ex is FormatException || ex is OverflowException)
            {
                return 0;
            }
        }

        /// <summary>Options 1 keeps the page layout; otherwise the text comes in reading order.</summary>
        public string ExtractFilePageText(string InputFileName, string Password, int Page, int Options)
        {
            var args = new List<string> { "-q", "-enc", "UTF-8", "-f", Page.ToString(), "-l", Page.ToString() };
            if (!string.IsNullOrEmpty(Password)) args.AddRange(new[] { "-upw", Password });
            if (Options == 1) args.Add("-layout");
            args.AddRange(new[] { InputFileName, "-" });
            return Tools.Run("pdftotext", out var text, args.ToArray()) == 0 ? text : string.Empty;
        }

        #endregion

        #region Pages

        public int PageCount()
        {
            return Current?.Pdf.PageCount ?? 0;
        }

        public int SelectPage(int PageNumber)
        {
            var doc = Current;
            if (doc == null || PageNumber < 1 || PageNumber > doc.Pdf.PageCount) return 0;
            if (doc.Page != PageNumber) CloseGraphics(doc);
            doc.Page = PageNumber;
            doc.StreamAfter = 0;
            return 1;
        }

        /// <summary>Adds pages of the selected page's size (A4 in an empty document) and selects the last one.</summary>
        public int NewPages(int PageCount)
        {
            var doc = Current;
            if (doc == null || PageCount < 1) return 0;
            CloseGraphics(doc);
            var model = CurrentPage;
            for (var i = 0; i < PageCount; i++)
            {
                var page = doc.Pdf.AddPage();
                if (model != null)
                {
                    page.Width = model.Width;
                    page.Height = model.Height;
                }
                else
                {
                    page.Size = PdfSharp.PageSize.A4;
                }
            }
            doc.Page = doc.Pdf.PageCount;
            doc.StreamAfter = 0;
            return 1;
        }

        public double PageWidth()
        {
            return CurrentPage?.Width.Point ?? 0;
        }

        public double PageHeight()
        {
            return CurrentPage?.Height.Point ?? 0;
        }

        public int SetPageDimensions(double NewPageWidth, double NewPageHeight)
        {
            var page = CurrentPage;
            if (page == null || NewPageWidth <= 0 || NewPageHeight <= 0) return 0;
            CloseGraphics(Current);
            page.Width = XUnit.FromPoint(NewPageWidth);
            page.Height = XUnit.FromPoint(NewPageHeight);
            return 1;
        }

        /// <summary>Sets the page's display rotation to a multiple of 90 degrees.</summary>
        public int RotatePage(int PageRotation)
        {
            var page = CurrentPage;
            if (page == null || PageRotation % 90 != 0) return 0;
            page.Rotate = (PageRotation % 360 + 360) % 360;
            return 1;
        }

        /// <summary>
        /// Redraws a rotated page (or one whose box does not start at 0,0) upright on a page of the
        /// size it is shown in, so that coordinates afterwards mean what the reader sees.
        /// </summary>
        public int NormalizePage(int NormalizeOptions)
        {
            var doc = Current;
            var page = CurrentPage;
            if (page == null) return 0;
            var box = page.MediaBox;
            if (page.Rotate % 360 == 0 && box.X1 == 0 && box.Y1 == 0) return 1;
            var captured = Capture(doc, doc.Page);
            var upright = doc.Pdf.InsertPage(doc.Page - 1);
            upright.Width = XUnit.FromPoint(captured.Rotation % 180 == 0 ? box.Width : box.Height);
            upright.Height = XUnit.FromPoint(captured.Rotation % 180 == 0 ? box.Height : box.Width);
            using (var gfx = XGraphics.FromPdfPage(upright))
                DrawPage(gfx, captured, new XRect(0, 0, upright.Width.Point, upright.Height.Point));
            doc.Pdf.Pages.RemoveAt(doc.Page);
            return 1;
        }

        /// <summary>Takes the page out of the document; DrawCapturedPage draws it onto another page.</summary>
        public int CapturePage(int pageCount)
        {
            var doc = Current;
            if (doc == null || pageCount < 1 || pageCount > doc.Pdf.PageCount) return 0;
            var captured = Capture(doc, pageCount);
            doc.Pdf.Pages.RemoveAt(pageCount - 1);
            doc.Page = Math.Max(1, Math.Min(doc.Page, doc.Pdf.PageCount));
            var id = ++_lastId;
            _capturedPages[id] = captured;
            return id;
        }

        public int DrawCapturedPage(int CapturedPageID, double Left, double Top, double Width, double Height)
        {
            if (!_capturedPages.TryGetValue(CapturedPageID, out var captured)) return 0;
            var gfx = Graphics();
            if (gfx == null) return 0;
            DrawPage(gfx, captured, Box(Left, Top, Width, Height));
            return 1;
        }

        public int SetOrigin(int Origin)
        {
            var doc = Current;
            if (doc == null || Origin < 0 || Origin > 3) return 0;
            doc.Origin = Origin;
            return 1;
        }

        /// <summary>
        /// Page images through pdftoppm. Options: 0 PNG, 1 JPEG, 2 TIFF. The page of the selected
        /// document is drawn as it is now, edits included.
        /// </summary>
        public int RenderPageToFile(double DPI, int Page, int Options, string FileName)
        {
            var doc = Current;
            if (doc == null || Page < 1 || Page > doc.Pdf.PageCount || DPI <= 0 || Options < 0 || Options > 2) return 0;
            var format = new[] { "png", "jpeg", "tiff" }[Options];
            var extension = new[] { ".png", ".jpg", ".tif" }[Options];
            var pdfPath = Tools.TempPath(".pdf");
            var imageBase = Tools.TempPath();
            try
            {
                File.WriteAllBytes(pdfPath, Snapshot(doc));
                var code = Tools.Run("pdftoppm", out _, "-q", "-f", Page.ToString(), "-l", Page.ToString(),
                    "-r", DPI.ToString(CultureInfo.InvariantCulture), "-" + format, "-singlefile", pdfPath, imageBase);
                if (code != 0 || !File.Exists(imageBase + extension)) return 0;
                if (File.Exists(FileName)) File.Delete(FileName);
                File.Move(imageBase + extension, FileName);
                return 1;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return 0;
            }
            finally
            {
                Tools.Delete(pdfPath, imageBase + extension);
            }
        }

        #endregion

        #region Content streams

        /// <summary>Starts a new content stream at the end of the page; drawing goes into it.</summary>
        public int NewContentStream()
        {
            var doc = Current;
            if (doc == null) return 0;
            CloseGraphics(doc);
            doc.StreamAfter = 0;
            return Graphics() == null ? 0 : 1;
        }

        /// <summary>Later drawing is painted right after the chosen stream (from 1), before the ones after it.</summary>
        public int SelectContentStream(int contentstreamPos)
        {
            var doc = Current;
            if (doc == null || contentstreamPos < 1 || contentstreamPos > ContentStreamCount()) return 0;
            CloseGraphics(doc);
            doc.StreamAfter = contentstreamPos == ContentStreamCount() ? 0 : contentstreamPos;
            return 1;
        }

        /// <summary>Moves the stream at position contentstreamPos to position p (both from 1).</summary>
        public int MoveContentStream(int contentstreamPos, int p)
        {
            var doc = Current;
            var count = ContentStreamCount();
            if (doc == null || contentstreamPos < 1 || contentstreamPos > count || p < 1 || p > count) return 0;
            CloseGraphics(doc);
            var streams = CurrentPage.Contents.Elements;
            var stream = streams[contentstreamPos - 1];
            streams.RemoveAt(contentstreamPos - 1);
            streams.Insert(p - 1, stream);
            return 1;
        }

        public int ContentStreamCount()
        {
            return CurrentPage?.Contents.Elements.Count ?? 0;
        }

        #endregion

        #region Text

        /// <summary>
        /// fontName is a family ("Arial") with an optional style in brackets ("Arial [Bold]",
        /// "Arial [Bold Italic]"); an installed font of the nearest family stands in for a missing one.
        /// </summary>
        public int AddTrueTypeFont(string fontName, int options)
        {
            if (string.IsNullOrWhiteSpace(fontName)) return 0;
            var bracket = fontName.IndexOf('[');
            var family = (bracket < 0 ? fontName : fontName.Substring(0, bracket)).Trim();
            var style = bracket < 0 ? "" : fontName.Substring(bracket).ToLowerInvariant();
            var fontStyle = (style.Contains("bold") ? XFontStyleEx.Bold : XFontStyleEx.Regular)
                | (style.Contains("italic") ? XFontStyleEx.Italic : XFontStyleEx.Regular);
            XFont font;
            try
            {
                font = new XFont(family, 10, fontStyle);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is ArgumentException)
            {
                return 0;
            }
            var id = ++_lastId;
            _fonts[id] = font;
            _font = id;
            return id;
        }

        public int SelectFont(int fontId)
        {
            if (!_fonts.ContainsKey(fontId)) return 0;
            _font = fontId;
            return 1;
        }

        public int SetTextSize(double fontSize)
        {
            if (fontSize <= 0) return 0;
            _textSize = fontSize;
            return 1;
        }

        /// <summary>Red, green and blue from 0 to 1.</summary>
        public int SetTextColor(double r, double g, double b)
        {
            _textColor = XColor.FromArgb(ToByte(r), ToByte(g), ToByte(b));
            return 1;
        }

        /// <summary>0 left, 1 centre, 2 right.</summary>
        public int SetTextAlign(int option)
        {
            if (option < 0 || option > 2) return 0;
            _textAlign = option;
            return 1;
        }

        /// <summary>Top is the baseline; the text starts at, is centred on or ends at Left by the alignment.</summary>
        public int DrawText(double left, double top, string text)
        {
            var gfx = Graphics();
            if (gfx == null || text == null) return 0;
            var point = Point(left, top);
            var format = _textAlign == 1 ? XStringFormats.BaseLineCenter : _textAlign == 2 ? XStringFormats.BaseLineRight : XStringFormats.BaseLineLeft;
            gfx.DrawString(text, TextFont(), new XSolidBrush(_textColor), point, format);
            return 1;
        }

        /// <summary>
        /// Wraps the text at spaces and line breaks into the box and returns the number of lines.
        /// Options place the lines vertically: 0 top, 1 middle, 2 bottom. Lines that do not fit
        /// are drawn all the same.
        /// </summary>
        public int DrawTextBox(double left, double top, double width, double height, string text, int options)
        {
            var gfx = Graphics();
            if (gfx == null || text == null) return 0;
            var box = Box(left, top, width, height);
            var font = TextFont();
            var lines = new List<string>();
            foreach (var paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                var line = "";
                foreach (var word in paragraph.Split(' '))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && gfx.MeasureString(candidate, font).Width > box.Width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }
                lines.Add(line);
            }
            var lineHeight = font.GetHeight();
            var y = box.Top;
            if (options == 1) y += (box.Height - lines.Count * lineHeight) / 2;
            else if (options == 2) y = box.Bottom - lines.Count * lineHeight;
            var brush = new XSolidBrush(_textColor);
            foreach (var line in lines)
            {
                var lineWidth = gfx.MeasureString(line, font).Width;
                var x = _textAlign == 1 ? box.Left + (box.Width - lineWidth) / 2 : _textAlign == 2 ? box.Right - lineWidth : box.Left;
                gfx.DrawString(line, font, brush, x, y, XStringFormats.TopLeft);
                y += lineHeight;
            }
            return lines.Count;
        }

        #endregion

        #region Images

        public int AddImageFromFile(string FileName, int Options)
        {
            try
            {
                return AddImageFromString(File.ReadAllBytes(FileName), Options);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return 0;
            }
        }

        /// <summary>Takes JPEG, PNG, BMP and GIF data and selects the new image.</summary>
        public int AddImageFromString(byte[] source, int options)
        {
            if (source == null || source.Length == 0) return 0;
            XImage image;
            try
            {
                image = XImage.FromStream(new MemoryStream(source));
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is ArgumentException || ex is NotSupportedException || ex is IOException)
            {
                return 0;
            }
            var id = ++_lastId;
            _images[id] = new Image { Data = source, XImage = image };
            _image = id;
            return id;
        }

        public int SelectImage(int ImageID)
        {
            if (!_images.ContainsKey(ImageID)) return 0;
            _image = ImageID;
            return 1;
        }

        public int ImageWidth()
        {
            return SelectedImage?.XImage.PixelWidth ?? 0;
        }

        public int ImageHeight()
        {
            return SelectedImage?.XImage.PixelHeight ?? 0;
        }

        /// <summary>Dots per inch as stored in the image.</summary>
        public int ImageHorizontalResolution()
        {
            return SelectedImage == null ? 0 : (int)Math.Round(SelectedImage.XImage.HorizontalResolution);
        }

        /// <summary>1 JPEG, 2 BMP, 3 TIFF, 4 PNG, 5 GIF, 0 anything else, read from the data.</summary>
        public int ImageType()
        {
            var data = SelectedImage?.Data;
            if (data == null || data.Length < 4) return 0;
            if (data[0] == 0xFF && data[1] == 0xD8) return 1;
            if (data[0] == 'B' && data[1] == 'M') return 2;
            if ((data[0] == 'I' && data[1] == 'I') || (data[0] == 'M' && data[1] == 'M')) return 3;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') return 4;
            if (data[0] == 'G' && data[1] == 'I' && data[2] == 'F') return 5;
            return 0;
        }

        public int SaveImageToFile(string FileName)
        {
            var image = SelectedImage;
            if (image == null) return 0;
            try
            {
                File.WriteAllBytes(FileName, image.Data);
                return 1;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return 0;
            }
        }

        public int DrawImage(double Left, double Top, double Width, double Height)
        {
            var image = SelectedImage;
            var gfx = image == null ? null : Graphics();
            if (gfx == null) return 0;
            gfx.DrawImage(image.XImage, Box(Left, Top, Width, Height));
            return 1;
        }

        public int ClearImage(int imageId)
        {
            return ReleaseImage(imageId);
        }

        public int ReleaseImage(int ImageID)
        {
            if (!_images.Remove(ImageID)) return 0;
            if (_image == ImageID) _image = 0;
            return 1;
        }

        #endregion

        #region Image lists

        /// <summary>
        /// Lists the images drawn on the selected page (pdfimages): JPEG data stays JPEG, all other
        /// images come as PNG. Returns the list id; an image-free page gives an empty list.
        /// </summary>
        public int GetPageImageList(int Options = 0)
        {
            var doc = Current;
            if (CurrentPage == null) return 0;
            var page = doc.Page.ToString();
            var pdfPath = Tools.TempPath(".pdf");
            var prefix = Tools.TempPath();
            try
            {
                File.WriteAllBytes(pdfPath, Snapshot(doc));
                if (Tools.Run("pdfimages", out var listing, "-list", "-f", page, "-l", page, pdfPath) != 0) return 0;
                if (Tools.Run("pdfimages", out _, "-j", "-png", "-f", page, "-l", page, pdfPath, prefix) != 0) return 0;
                var files = Directory.GetFiles(Path.GetDirectoryName(prefix), Path.GetFileName(prefix) + "-*").OrderBy(f => f, StringComparer.Ordinal).ToList();
                // Listing: two header lines, then "page num type width height color comp bpc enc interp object ID x-ppi y-ppi size ratio".
                var rows = listing.Split('\n').Skip(2).Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Where(c => c.Length >= 14).ToList();
                var items = new List<ListedImage>();
                for (var i = 0; i < files.Count && i < rows.Count; i++)
                {
                    var row = rows[i];
                    items.Add(new ListedImage
                    {
                        Data = File.ReadAllBytes(files[i]),
                        Format = files[i].EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ? "JPEG" : "PNG",
                        Width = int.Parse(row[3], CultureInfo.InvariantCulture),
                        Height = int.Parse(row[4], CultureInfo.InvariantCulture),
                        Components = int.Parse(row[6], CultureInfo.InvariantCulture),
                        BitsPerComponent = int.Parse(row[7], CultureInfo.InvariantCulture),
                        XPpi = double.Parse(row[12], CultureInfo.InvariantCulture),
                        YPpi = double.Parse(row[13], CultureInfo.InvariantCulture),
                    });
                }
                Tools.Delete(files.ToArray());
                var id = ++_lastId;
                _imageLists[id] = items;
                return id;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is FormatException)
            {
                return 0;
            }
            finally
            {
                Tools.Delete(pdfPath);
            }
        }

        public int GetImageListCount(int ImageListID)
        {
            return _imageLists.TryGetValue(ImageListID, out var items) ? items.Count : 0;
        }

        /// <summary>PropertyID: 1 width, 2 height (pixels), 3 colour components, 4 bits per component.</summary>
        public int GetImageListItemIntProperty(int ImageListID, int ImageIndex, int PropertyID)
        {
            var item = ListItem(ImageListID, ImageIndex);
            if (item == null) return 0;
            switch (PropertyID)
            {
                case 1: return item.Width;
                case 2: return item.Height;
                case 3: return item.Components;
                case 4: return item.BitsPerComponent;
                default: return 0;
            }
        }

        /// <summary>options: 1 horizontal, 2 vertical resolution on the page in dots per inch.</summary>
        public double GetImageListItemDblProperty(int ImageListID, int ImageIndex, int options = 0)
        {
            var item = ListItem(ImageListID, ImageIndex);
            if (item == null) return 0;
            return options == 1 ? item.XPpi : options == 2 ? item.YPpi : 0;
        }

        /// <summary>The image file's bytes (see GetImageListItemFormatDesc).</summary>
        public byte[] GetImageListItemDataToString(int ImageListID, int ImageIndex, int options = 0)
        {
            return ListItem(ImageListID, ImageIndex)?.Data ?? new byte[0];
        }

        /// <summary>"JPEG" or "PNG".</summary>
        public string GetImageListItemFormatDesc(int ImageListID, int ImageIndex, int options = 0)
        {
            return ListItem(ImageListID, ImageIndex)?.Format ?? string.Empty;
        }

        public int ReleaseImageList(int ImageListID)
        {
            return _imageLists.Remove(ImageListID) ? 1 : 0;
        }

        #endregion

        public void Dispose()
        {
            foreach (var doc in _documents.Values) doc.Graphics?.Dispose();
            _documents.Clear();
            _images.Clear();
            _imageLists.Clear();
            _capturedPages.Clear();
            _selected = 0;
        }

        #region Internals

        private Document Current => _documents.TryGetValue(_selected, out var doc) ? doc : null;

        private PdfPage CurrentPage
        {
            get
            {
                var doc = Current;
                return doc == null || doc.Page > doc.Pdf.PageCount ? null : doc.Pdf.Pages[doc.Page - 1];
            }
        }

        private Image SelectedImage => _images.TryGetValue(_image, out var image) ? image : null;

        private ListedImage ListItem(int listId, int index)
        {
            return _imageLists.TryGetValue(listId, out var items) && index >= 1 && index <= items.Count ? items[index - 1] : null;
        }

        private int AddDocument(PdfDocument pdf)
        {
            var id = ++_lastId;
            _documents[id] = new Document { Pdf = pdf };
            _selected = id;
            return id;
        }

        private static PdfDocument Open(byte[] bytes, string password, PdfDocumentOpenMode mode)
        {
            try
            {
                return PdfReader.Open(new MemoryStream(bytes), password ?? "", mode);
            }
            catch (Exception)
            {
                // Whatever PDFsharp cannot read (no PDF, wrong password, damaged) counts as a failed load.
                return null;
            }
        }

        /// <summary>
        /// The document as PDF bytes. PDFsharp writes a document only once, so it is read back in
        /// from these bytes and stays editable.
        /// </summary>
        private static byte[] Snapshot(Document doc)
        {
            CloseGraphics(doc);
            using (var stream = new MemoryStream())
            {
                doc.Pdf.Save(stream, false);
                var bytes = stream.ToArray();
                doc.Pdf = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
                return bytes;
            }
        }

        /// <summary>
        /// The page as a form to draw elsewhere. The display rotation is taken off the page first
        /// and kept apart, since PDFsharp does not place the form of a rotated page in its box.
        /// </summary>
        private static CapturedPage Capture(Document doc, int page)
        {
            var pdfPage = doc.Pdf.Pages[page - 1];
            var rotation = (pdfPage.Rotate % 360 + 360) % 360;
            pdfPage.Rotate = 0;
            var form = XPdfForm.FromStream(new MemoryStream(Snapshot(doc)));
            form.PageNumber = page;
            return new CapturedPage { Form = form, Rotation = rotation };
        }

        /// <summary>Draws the captured page into the box as it was shown, turned by its rotation.</summary>
        private static void DrawPage(XGraphics gfx, CapturedPage page, XRect box)
        {
            var state = gfx.Save();
            gfx.TranslateTransform(box.X, box.Y);
            if (page.Rotation == 90) gfx.TranslateTransform(box.Width, 0);
            else if (page.Rotation == 180) gfx.TranslateTransform(box.Width, box.Height);
            else if (page.Rotation == 270) gfx.TranslateTransform(0, box.Height);
            gfx.RotateTransform(page.Rotation);
            if (page.Rotation % 180 == 0) gfx.DrawImage(page.Form, 0, 0, box.Width, box.Height);
            else gfx.DrawImage(page.Form, 0, 0, box.Height, box.Width);
            gfx.Restore(state);
        }

        private static void CloseGraphics(Document doc)
        {
            if (doc?.Graphics == null) return;
            doc.Graphics.Dispose();
            doc.Graphics = null;
        }

        /// <summary>
        /// The drawing surface of the selected page: a content stream of its own, added at the end or
        /// after the stream SelectContentStream chose, kept open until the page or document changes.
        /// </summary>
        private XGraphics Graphics()
        {
            var doc = Current;
            var page = CurrentPage;
            if (page == null) return null;
            if (doc.Graphics != null) return doc.Graphics;
            doc.Graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
            if (doc.StreamAfter > 0)
            {
                var streams = page.Contents.Elements;
                var stream = streams[streams.Count - 1];
                streams.RemoveAt(streams.Count - 1);
                streams.Insert(doc.StreamAfter, stream);
                doc.StreamAfter = 0;
            }
            return doc.Graphics;
        }

        private XFont TextFont()
        {
            var family = _fonts.TryGetValue(_font, out var font) ? font.FontFamily.Name : "Arial";
            var style = font?.Style ?? XFontStyleEx.Regular;
            return new XFont(family, _textSize, style);
        }

        /// <summary>A point in the current origin's coordinates in PDFsharp's (top left, y down).</summary>
        private XPoint Point(double left, double top)
        {
            var doc = Current;
            var page = CurrentPage;
            var x = doc.Origin >= 2 ? page.Width.Point - left : left;
            var y = doc.Origin == 1 || doc.Origin == 2 ? top : page.Height.Point - top;
            return new XPoint(x, y);
        }

        /// <summary>A box whose corner nearest the origin is given by Left and Top.</summary>
        private XRect Box(double left, double top, double width, double height)
        {
            var corner = Point(left, top);
            var x = Current.Origin >= 2 ? corner.X - width : corner.X;
            return new XRect(x, corner.Y, width, height);
        }

        private static List<int> ParseRanges(string ranges, int pageCount)
        {
            var pages = new List<int>();
            foreach (var part in (ranges ?? "").Split(',').Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                var bounds = part.Split('-');
                var from = int.Parse(bounds[0].Trim(), CultureInfo.InvariantCulture);
                var to = bounds.Length > 1 ? int.Parse(bounds[1].Trim(), CultureInfo.InvariantCulture) : from;
                for (var n = from; from <= to ? n <= to : n >= to; n += from <= to ? 1 : -1)
                    if (n >= 1 && n <= pageCount) pages.Add(n);
            }
            return pages;
        }

        private static int ToByte(double value)
        {
            return (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
        }

        #endregion
    }
}
