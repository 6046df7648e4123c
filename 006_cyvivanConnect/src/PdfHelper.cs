using System;
using System.Collections.Generic;
using System.IO;
using ServiceStack.Logging;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect {
    /// <summary>
    /// Stamps signatures into PDF documents and turns PDF pages into images, through the Quick PDF
    /// Library version chosen in the settings (V11: 11.14, V13: 13.11).
    /// </summary>
    public class PdfHelper : IDisposable {
        /// <summary>
        /// Resolution of page images. An A4 page gives 1654x2339 pixels, enough for ImageHelper to
        /// read a printed QR code.
        /// </summary>
        private const int IMAGE_DPI = 200;
        private const int RENDER_PNG = 0;
        private const int ORIGIN_TOP_LEFT = 1;
        // The stamp goes into the right half of the last page, in a box this high above the margin.
        private const double STAMP_MARGIN = 40;
        private const double STAMP_HEIGHT = 80;
        private const double LABEL_TEXT_SIZE = 8;

        private static ILog s_log = LogManager.GetLogger(typeof(PdfHelper));

        private readonly IPDFLibrary _pdf;

        public PdfHelper(QuickPdfVersion version = QuickPdfVersion.V13) {
            _pdf = version == QuickPdfVersion.V11 ? (IPDFLibrary)new QuickPdfLibrary1114() : new QuickPdfLibrary1311();
        }

        /// <summary>
        /// Stamps the signature image (kept in proportion) and the label below it into the lower
        /// right of the last page and saves the document in place. A rotated page is turned upright
        /// first. False when there is nothing to stamp or the file cannot be read, the image not
        /// decoded or the file not written; the file then stays as it was.
        /// </summary>
        public bool StampPdf(string path, byte[] signature = null, string label = null) {
            var hasSignature = signature != null && signature.Length > 0;
            var hasLabel = !string.IsNullOrWhiteSpace(label);
            if (!hasSignature && !hasLabel) {
                return false;
            }

            if (_pdf.LoadFromFile(path) != 1) {
                s_log.Warn("Could not load PDF to stamp: " + path);
                return false;
            }
            var documentId = _pdf.SelectedDocument();
            try {
                _pdf.SelectPage(_pdf.PageCount());
                _pdf.NormalizePage(0);
                _pdf.SetOrigin(ORIGIN_TOP_LEFT);
                _pdf.NewContentStream();

                var left = _pdf.PageWidth() / 2;
                var width = _pdf.PageWidth() / 2 - STAMP_MARGIN;
                var top = _pdf.PageHeight() - STAMP_MARGIN - STAMP_HEIGHT;
                var height = STAMP_HEIGHT;

                if (hasSignature) {
                    var imageId = _pdf.AddImageFromString(signature, 0);
                    if (imageId == 0) {
                        s_log.Warn("Signature is no readable image, PDF not stamped: " + path);
                        return false;
                    }
                    // With a label the image takes the upper part of the box.
                    var imageHeight = hasLabel ? height * 0.6 : height;
                    var scale = Math.Min(width / _pdf.ImageWidth(), imageHeight / _pdf.ImageHeight());
                    _pdf.DrawImage(left, top, _pdf.ImageWidth() * scale, _pdf.ImageHeight() * scale);
                    _pdf.ReleaseImage(imageId);
                    top += imageHeight;
                    height -= imageHeight;
                }

                if (hasLabel) {
                    _pdf.SelectFont(_pdf.AddTrueTypeFont("Arial", 1));
                    _pdf.SetTextSize(LABEL_TEXT_SIZE);
                    _pdf.SetTextColor(0, 0, 0);
                    _pdf.SetTextAlign(0);
                    _pdf.DrawTextBox(left, top, width, height, label, 0);
                }

                if (_pdf.SaveToFile(path) != 1) {
                    s_log.Warn("Could not save stamped PDF: " + path);
                    return false;
                }
                return true;
            }
            finally {
                _pdf.RemoveDocument(documentId);
            }
        }

        /// <summary>
        /// Renders each page (or only the first) as a PNG file in the temp folder. A PDF that cannot
        /// be read gives no images; a page that cannot be rendered is left out.
        /// </summary>
        public List<ImageDto> ConvertPdfPagesToImages(string path, bool onlyFirstPage = false) {
            var images = new List<ImageDto>();
            if (_pdf.LoadFromFile(path) != 1) {
                s_log.Warn("Could not load PDF to convert: " + path);
                return images;
            }
            var documentId = _pdf.SelectedDocument();
            try {
                var pageCount = onlyFirstPage ? Math.Min(1, _pdf.PageCount()) : _pdf.PageCount();
                // Several scans of the same name may be converted at once.
                var name = Path.GetFileNameWithoutExtension(path) + "_" + Guid.NewGuid().ToString("N");
                for (var page = 1; page <= pageCount; page++) {
                    var imagePath = Path.Combine(PathHelper.CyvivanConnect_TempDir, $"{name}_{page}.png");
                    if (_pdf.RenderPageToFile(IMAGE_DPI, page, RENDER_PNG, imagePath) == 1) {
                        images.Add(new ImageDto { SourcePath = path, ImagePath = imagePath });
                    }
                    else {
                        s_log.Warn($"Could not render page {page} of {path}");
                    }
                }
            }
            finally {
                _pdf.RemoveDocument(documentId);
            }
            return images;
        }

        public void Dispose() {
            (_pdf as IDisposable)?.Dispose();
        }

        public class ImageDto {
            /// <summary>
            /// The image file; for a PDF page the rendered PNG.
            /// </summary>
            public string ImagePath { get; set; }

            /// <summary>
            /// The file the image was taken from.
            /// </summary>
            public string SourcePath { get; set; }
        }
    }
}
