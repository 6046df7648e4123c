/*
 * Decodes QR codes from images or from the first page of a PDF, and normalises uploaded images by
 * applying EXIF rotation, scaling and re-encoding. ExtractQrCode runs a fixed chain of decode
 * attempts: the whole image, the right half, quarter scale, the left half, double scale and a
 * blurred copy. Each attempt goes through DecodeImage, which tries four 90° rotations and records
 * every step in one shared QrCodeResult until a step succeeds. ScaleDownImage rewrites an
 * ImageContainer's bytes, Base64 copy, content type and extension in place. SanitizeImageFromBytes
 * uses it and falls back to a full-size redraw when the format cannot be scaled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ServiceStack;
using ServiceStack.Logging;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ZXing;

namespace cyvivan.Connect {
    public static class ImageHelper {
        /// <summary>
        /// The 2x upscale attempt runs only when both width and height are below this many pixels.
        /// </summary>
        private const int MAX_SIZE = 4000;

        /// <summary>
        /// Used to warn when an image format is not scaled.
        /// </summary>
        private static ILog s_log = LogManager.GetLogger(typeof(ImageHelper));

        #region Open Source components for QR

        /// <summary>
        /// May overwrite img.ImagePath with the path of the rendered PDF page. An unsupported
        /// extension throws NotSupportedException, while an empty path returns an unsuccessful
        /// result that holds only its log.
        /// </summary>
        public static QrCodeResult ExtractQrCode(PdfHelper.ImageDto img) {
            var qrResult = new QrCodeResult { Image = img, ActionLog = new List<string>() };

            // The extension of ImagePath, or of SourcePath as the default, picks the branch below.
            // Lower-casing lets ".PNG" match ".png".
            var file = new FileInfo(img.ImagePath.WithDefault(img.SourcePath));
            switch (file.Extension.ToLower()) {
                case ".pdf":
                    using (var helper = new PdfHelper()) {
                        // Only the first page is rendered. If no page comes back, ImagePath
                        // becomes null and the empty check below skips decoding.
                        img.ImagePath = helper.ConvertPdfPagesToImages(img.ImagePath.WithDefault(img.SourcePath), onlyFirstPage: true).FirstOrDefault()?.ImagePath;
                        qrResult.ActionLog.Add("Converted PDF to IMG");
                    }
                    // Continues into the image branch with the newly rendered path.
                    goto case ".bmp";
                case ".bmp":
                case ".gif":
                case ".jpg":
                case ".png":
                case ".exif":
                case ".tiff":
                    if (!img.ImagePath.IsNullOrEmptyAfterTrim()) {
                        try {
                            using (var bitmap = new Bitmap(img.ImagePath)) {
                                qrResult.ActionLog.Add("Created Bitmap");

                                // The reader is restricted to QR codes, and the same reader is
                                // reused for every attempt.
                                var reader = new BarcodeReader { Options = { PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE } } };
                                DecodeImage(reader, bitmap, qrResult);

                                // Each fallback runs only if everything before it failed, so the
                                // first success wins. Crops log as scale 100, so SuccessAction
                                // does not tell the whole image from a half.
                                if (!qrResult.Success) {
                                    using (var rightHalf = GetRightHalf(bitmap)) {
                                        DecodeImage(reader, rightHalf, qrResult);
                                    }
                                }
                                if (!qrResult.Success) {
                                    DecodeImageScaled(reader, bitmap, qrResult, 0.25);
                                }
                                if (!qrResult.Success) {
                                    using (var leftHalf = GetLeftHalf(bitmap)) {
                                        DecodeImage(reader, leftHalf, qrResult);
                                    }
                                }
                                // Example: 3000x2000 is tried at 6000x4000, while an image 4000
                                // pixels wide skips this step.
                                if (!qrResult.Success && bitmap.Width < MAX_SIZE && bitmap.Height < MAX_SIZE) {
                                    DecodeImageScaled(reader, bitmap, qrResult, 2);
                                }
                                if (!qrResult.Success) {
                                    DecodeImageBlurred(reader, bitmap, qrResult);
                                }
                            }
                        }
                        finally {
                            // Runs whether decoding succeeds or throws.
                            GC.Collect();
                        }
                    }
                    break;
                default:
                    throw new NotSupportedException("Image typ not supported. Use one of the following formats: GIF, EXIF, JPG, PNG and TIFF");
            }

            return qrResult;
        }

        /// <summary>
        /// The file name is the base name of fileName plus "." and extension, so extension is
        /// expected without a dot, e.g. ("photo.jpg", "png") gives "photo.png" in the temp
        /// directory. The written bytes are PNG or JPEG as ScaleDownImage chooses, whatever
        /// extension says.
        /// </summary>
        public static string SanitizeImageFromBytes(byte[] imageBytes, string fileName, string extension, int maxWidth = 1500, int maxHeight = 1500) {
            var sanitizedFilePath = Path.Combine(PathHelper.CyvivanConnect_TempDir, Path.GetFileNameWithoutExtension(fileName) + "." + extension);

            var img = new ImageContainer {
                ImageData = imageBytes,
                FileExtension = extension
            };

            // True means the bytes were scaled and re-encoded. False means an unscalable format
            // such as GIF, which the else branch redraws at its original size.
            if (img.ScaleDownImage(maxWidth, maxHeight)) {
                File.WriteAllBytes(sanitizedFilePath, img.ImageData);
            }
            else {
                using (var stream = new MemoryStream(imageBytes))
                using (var image = System.Drawing.Image.FromStream(stream)) {
                    if (image == null) {
                        throw new ArgumentException("Could not parse image");
                    }
                    // PNG sources get a premultiplied 32bpp ARGB target so that transparency
                    // survives the redraw.
                    var isPng = System.Drawing.Imaging.ImageFormat.Png.Equals(image.RawFormat);

                    // Rotating first means Width and Height below are already swapped for 90°
                    // orientations.
                    RotateImageByExifOrientationData(image);

                    using (var scaledImage = isPng
                        ? new Bitmap(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb)
                        : new Bitmap(image.Width, image.Height)) {
                        using (var graphics = Graphics.FromImage(scaledImage)) {
                            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                            graphics.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                        }

                        scaledImage.Save(sanitizedFilePath);
                    }
                }
            }

            return sanitizedFilePath;
        }

        /// <summary>
        /// Blurs a copy so that the caller's bitmap stays sharp for any further attempts. The
        /// default radius is 2.
        /// </summary>
        private static void DecodeImageBlurred(BarcodeReader reader, Bitmap bitmap, QrCodeResult qrResult, int blurLevel = 2) {
            using (var blurredImage = new Bitmap(bitmap)) {
                FastBlur(blurredImage, blurLevel);
                DecodeImage(reader, blurredImage, qrResult);
            }
        }

        /// <summary>
        /// Factors outside (0, 5) are ignored silently. Sizes are truncated, e.g. 1001x801 at 0.25
        /// becomes 250x200, logged as 25%.
        /// </summary>
        private static void DecodeImageScaled(BarcodeReader reader, Bitmap bitmap, QrCodeResult qrResult, double scaling) {
            if (scaling < 5 && scaling > 0) {
                using (var scaledImage = new Bitmap(bitmap, new Size((int)(bitmap.Width * scaling), (int)(bitmap.Height * scaling)))) {
                    DecodeImage(reader, scaledImage, qrResult, (int)(scaling * 100));
                }
            }
        }

        /// <summary>
        /// Tries up to four times, turning the bitmap in place 90° counterclockwise after each
        /// miss. Four misses bring it back to its original orientation, which the later attempts on
        /// the same bitmap rely on. A hit exits by setting attempt to 4 and leaves the bitmap
        /// rotated.
        /// </summary>
        private static void DecodeImage(BarcodeReader reader, Bitmap bitmap, QrCodeResult qrResult, int scaling = 100) {
            for (var attempt = 0; attempt < 4; attempt++) {
                qrResult.ActionLog.Add($"Decode image with {scaling}% scaling");
                // When nothing is found the null-conditionals leave result null, which counts as a
                // miss. Several codes are joined with newlines.
                var result = reader.DecodeMultiple(bitmap)?.Select(r => r.Text)?.Join(Environment.NewLine);
                if (!result.IsNullOrEmpty()) {
                    qrResult.Content = result;
                    qrResult.Success = true;
                    // Example: a hit on the third try (attempt 2) at 25% gives
                    // "rotate_-180_scale_25".
                    qrResult.SuccessAction = $"rotate_-{attempt * 90}_scale_{scaling}";
                    attempt = 4;
                }
                else {
                    GC.Collect();
                    qrResult.ActionLog.Add($"Rotate image 90 degree counterclockwise");
                    bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                }
            }
        }

        /// <summary>
        /// Blurs in place with a box filter of width 2*radius+1: a horizontal pass of running sums
        /// into the r, g and b arrays, then a vertical pass over those arrays. Pixels are read as
        /// 32bpp ARGB. A radius below 1 returns after reading and changes nothing.
        /// </summary>
        public static void FastBlur(this Bitmap SourceImage, int radius) {
            Rectangle rect = new Rectangle(0, 0, SourceImage.Width, SourceImage.Height);
            int[] pix = new int[rect.Width * rect.Height];
            int[] pix1 = new int[rect.Width * rect.Height];
            System.Drawing.Imaging.BitmapData bits = SourceImage.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Runtime.InteropServices.Marshal.Copy(bits.Scan0, pix1, 0, pix1.Length);
            SourceImage.UnlockBits(bits);
            int w = rect.Width;
            int h = rect.Height;
            if (radius < 1)
                return;
            int wm = w - 1;
            int hm = h - 1;
            int wh = w * h;
            int div = radius + radius + 1;
            int[] r = new int[wh];
            int[] g = new int[wh];
            int[] b = new int[wh];
            int rsum, gsum, bsum, x, y, i, p, yi, yw;
            int[] vmin = new int[Math.Max(w, h)];
            int[] vmax = new int[Math.Max(w, h)];
            // Division lookup: a window sum of div channel values is at most 255*div, which stays
            // below 256*div. Example: radius 2 gives div 5, and dv[1000] is 200.
            int[] dv = new int[256 * div];
            for (i = 0; i < 256 * div; i++) {
                dv[i] = i / div;
            }
            yw = yi = 0;
            for (y = 0; y < h; y++) {
                rsum = gsum = bsum = 0;
                for (i = -radius; i <= radius; i++) {
                    // Indices are clamped to [0, wm], so edge pixels repeat. With radius 2 the
                    // first window of a row counts pixel 0 three times plus pixels 1 and 2.
                    p = pix1[yi + min(wm, max(i, 0))];
                    rsum += (p & 0xff0000) >> 16;
                    gsum += (p & 0x00ff00) >> 8;
                    bsum += p & 0x0000ff;
                }
                for (x = 0; x < w; x++) {
                    r[yi] = dv[rsum];
                    g[yi] = dv[gsum];
                    b[yi] = dv[bsum];
                    // These offsets depend only on x, so they are filled on the first row and
                    // reused. vmin holds the pixel entering the window on the right, vmax the one
                    // leaving on the left.
                    if (y == 0) {
                        vmin[x] = min(x + radius + 1, wm);
                        vmax[x] = max(x - radius, 0);
                    }
                    int p1 = pix1[yw + vmin[x]];
                    int p2 = pix1[yw + vmax[x]];
                    // The difference of the masked values is a multiple of 2^16, so the arithmetic
                    // shift gives the exact signed channel change.
                    rsum += ((p1 & 0xff0000) - (p2 & 0xff0000)) >> 16;
                    gsum += ((p1 & 0x00ff00) - (p2 & 0x00ff00)) >> 8;
                    bsum += (p1 & 0x0000ff) - (p2 & 0x0000ff);
                    yi++;
                }
                yw += w;
            }
            for (x = 0; x < w; x++) {
                rsum = gsum = bsum = 0;
                // The column window starts radius rows above the top, and Math.Max clamps it to
                // row 0 so that the top row repeats.
                int yp1 = -radius * w;
                for (i = -radius; i <= radius; i++) {
                    yi = Math.Max(0, yp1) + x;
                    rsum += r[yi];
                    gsum += g[yi];
                    bsum += b[yi];
                    yp1 += w;
                }
                yi = x;
                for (y = 0; y < h; y++) {
                    // Alpha is forced to 255, so any transparency in the source is lost.
                    pix[yi] = unchecked((int) 0xff000000) | (dv[rsum] << 16) | (dv[gsum] << 8) | dv[bsum];
                    if (x == 0) {
                        // The same arrays are reused, now holding row offsets already multiplied
                        // by w, filled on the first column.
                        vmin[y] = min(y + radius + 1, hm) * w;
                        vmax[y] = max(y - radius, 0) * w;
                    }
                    p = x + vmin[y];
                    rsum += r[p] - r[x + vmax[y]];
                    gsum += g[p] - g[x + vmax[y]];
                    bsum += b[p] - b[x + vmax[y]];
                    yi += w;
                }
            }
            // The blurred pixels are written back into the source bitmap itself.
            bits = SourceImage.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Runtime.InteropServices.Marshal.Copy(pix, 0, bits.Scan0, pix.Length);
            SourceImage.UnlockBits(bits);
        }

        static int min(int a, int b) {
            return Math.Min(a, b);
        }

        static int max(int a, int b) {
            return Math.Max(a, b);
        }

        /// <summary>
        /// Width is truncated, e.g. 101 pixels gives a 50-pixel left half.
        /// </summary>
        private static Bitmap GetLeftHalf(this Bitmap img) {
            Rectangle cropArea = new Rectangle(0, 0, img.Width/2, img.Height);
            return CropImage(img, cropArea);
        }

        /// <summary>
        /// The crop starts at width/2+1, so column width/2 falls in neither half. Example: width
        /// 100 gives columns 51 to 99.
        /// </summary>
        private static Bitmap GetRightHalf(this Bitmap img) {
            int x = img.Width / 2 + 1;
            Rectangle cropArea = new Rectangle(x, 0, img.Width - x, img.Height);
            return CropImage(img, cropArea);
        }

        /// <summary>
        /// Returns a new bitmap in the source pixel format, and the caller disposes it, as the
        /// using blocks in ExtractQrCode do.
        /// </summary>
        private static Bitmap CropImage(this Bitmap scr, Rectangle cropArea) {
            return scr.Clone(cropArea, scr.PixelFormat);
        }
#endregion 
#region Scaling

        /// <summary>
        /// Scales down imagen on its byte[] property
        /// </summary>
        public static bool ScaleDownImage(this ImageContainer imageData, int maxPixelWidth, int maxPixelHeight, bool forceSquared = false) {
            // Image.FromStream throws ArgumentException for bytes it cannot parse.
            using (var stream = new MemoryStream(imageData.ImageData))
            using (var image = System.Drawing.Image.FromStream(stream)) {
                if (image == null) {
                    throw new ArgumentException("Could not parse image");
                }

                // Set from the source format first, so that even unscaled formats such as GIF get
                // a content type and extension before the early return.
                SetContentType(imageData, image.RawFormat);

                // Only JPEG, PNG, TIFF and BMP are re-encoded. Any other format keeps its bytes,
                // gets only ImageData64 and returns false.
                if (!SupportsScaleDown(image.RawFormat)) {
                    s_log.Warn("Scale down for image format not supported. " + imageData.ImageId);
                    imageData.ImageData64 = Convert.ToBase64String(imageData.ImageData);
                    return false;
                }

                var isPng = System.Drawing.Imaging.ImageFormat.Png.Equals(image.RawFormat);

                // PNG stays PNG, while JPEG, TIFF and BMP are all written as JPEG, and the content
                // type is updated to match.
                var imageFormat = isPng ? System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Jpeg;
                SetContentType(imageData, imageFormat);

                if (imageData.Copyright.IsNullOrEmpty()) {
                    imageData.Copyright = image.getCopyright();
                }

                RotateImageByExifOrientationData(image);

                // Forced squares use the larger ratio so the short side fits and the long side is
                // cropped, otherwise the smaller ratio so both sides fit. Example: 4000x2000 into
                // 1000x1000 gives 0.25 (1000x500), or 0.5 when forced (2000x1000).
                double scaleFactor = 1;
                if (forceSquared) {
                    scaleFactor = Math.Max((double)maxPixelWidth / image.Width, (double)maxPixelHeight / image.Height);
                }
                else {
                    scaleFactor = Math.Min((double)maxPixelWidth / image.Width, (double)maxPixelHeight / image.Height);
                }

                int scaledHeight = image.Height, scaledWidth = image.Width;
                // Never enlarges: a factor of 1 or more keeps the original size.
                if(scaleFactor > 0 && scaleFactor < 1) {
                    scaledHeight = (int)(scaledHeight * scaleFactor);
                    scaledWidth = (int)(scaledWidth * scaleFactor);
                }


                int cropY = 0, cropX = 0;

                // Crop offsets are found in scaled pixels, then divided by the factor to get
                // source pixels. Example: forced 4000x2000 at 0.5 gives cropX = 500, that is 1000
                // source pixels. The source rectangle is then 2000x2000 from x 1000, drawn into
                // 1000x1000.
                if (forceSquared) {
                    if (scaledHeight > scaledWidth) {
                        cropY = (scaledHeight - scaledWidth) / 2;
                        if (scaleFactor > 0 && scaleFactor < 1) {
                            cropY = (int)(cropY / scaleFactor);
                        }
                        scaledHeight = scaledWidth;
                    } else if (scaledWidth > scaledHeight) {
                        cropX = (scaledWidth - scaledHeight) / 2;
                        if (scaleFactor > 0 && scaleFactor < 1) {
                            cropX = (int)(cropX / scaleFactor);
                        }
                        scaledWidth = scaledHeight;
                    }
                }

                using (var scaledImage = isPng 
                    ? new Bitmap(scaledWidth, scaledHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb)
                    : new Bitmap(scaledWidth, scaledHeight))
                {
                    using (var graphics = Graphics.FromImage(scaledImage)) {
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        // The source rectangle is trimmed equally on both sides by the crop
                        // offsets.
                        graphics.DrawImage(image, new Rectangle(0, 0, scaledWidth, scaledHeight), new Rectangle(cropX, cropY, image.Width - (cropX * 2), image.Height - (cropY * 2)), GraphicsUnit.Pixel);
                    }
                    var copyrightObject = image.getCopyrightProperty();
                    if(copyrightObject != null) {
                        scaledImage.SetPropertyItem(copyrightObject);
                    }

                    // The encoded bytes replace ImageData, and the Base64 copy is refreshed from
                    // them.
                    using (System.IO.Stream ms = new System.IO.MemoryStream()) {
                        scaledImage.Save(ms, imageFormat);
                        ms.Seek(0, SeekOrigin.Begin);
                        imageData.ImageData = ReadFully(ms);
                    }
                    imageData.ImageData64 = Convert.ToBase64String(imageData.ImageData);
                }
            }
            return true;
        }

        /// <summary>
        /// ImageFormat equality compares the format Guid, so a format loaded from a stream matches
        /// these static instances.
        /// </summary>
        private static bool SupportsScaleDown(System.Drawing.Imaging.ImageFormat rawFormat) {
            return rawFormat.IsIn(
                EqualityComparer<System.Drawing.Imaging.ImageFormat>.Default,
                System.Drawing.Imaging.ImageFormat.Jpeg,
                System.Drawing.Imaging.ImageFormat.Png,
                System.Drawing.Imaging.ImageFormat.Tiff,
                System.Drawing.Imaging.ImageFormat.Bmp
                );
        }

        /// <summary>
        /// Extensions carry a leading dot. GIF is named here even though it is never scaled, and
        /// formats not listed leave both fields unchanged.
        /// </summary>
        private static void SetContentType(ImageContainer image, System.Drawing.Imaging.ImageFormat rawFormat) {
            if (image == null) {
                throw new ArgumentNullException(nameof(image));
            }

            if (rawFormat == null) {
                throw new ArgumentNullException(nameof(rawFormat));
            }

            if (System.Drawing.Imaging.ImageFormat.Png.Equals(rawFormat)) {
                image.ContentType = "image/png";
                image.FileExtension = ".png";
            }
            else if (System.Drawing.Imaging.ImageFormat.Bmp.Equals(rawFormat)) {
                image.ContentType = "image/bmp";
                image.FileExtension = ".bmp";
            }
            else if (System.Drawing.Imaging.ImageFormat.Jpeg.Equals(rawFormat)) {
                image.ContentType = "image/jpeg";
                image.FileExtension = ".jpeg";
            }
            else if (System.Drawing.Imaging.ImageFormat.Tiff.Equals(rawFormat)) {
                image.ContentType = "image/tiff";
                image.FileExtension = ".tiff";
            }
            else if (System.Drawing.Imaging.ImageFormat.Gif.Equals(rawFormat)) {
                image.ContentType = "image/gif";
                image.FileExtension = ".gif";
            }
        }

        /// <summary>
        /// 0x0112 is the EXIF Orientation tag. The image is turned in place and the tag removed, so
        /// a second call or a later viewer does not apply it again. Returns the transform that was
        /// applied, or none.
        /// </summary>
        public static RotateFlipType RotateImageByExifOrientationData(System.Drawing.Image srcImg) {
            const int orientationPropertyId = 0x0112;
            RotateFlipType rotateFlipType = RotateFlipType.RotateNoneFlipNone;
            if (srcImg.PropertyIdList.Contains(orientationPropertyId)) {
                rotateFlipType = GetRotateFlipTypeByExifOrientationData(srcImg.GetPropertyItem(orientationPropertyId).Value[0]);
                if (rotateFlipType != RotateFlipType.RotateNoneFlipNone) {
                    srcImg.RotateFlip(rotateFlipType);
                    srcImg.RemovePropertyItem(orientationPropertyId);
                }
            }
            return rotateFlipType;
        }

        /// <summary>
        /// Maps EXIF orientation values 1 to 8 to GDI+ transforms, and unknown values to no change.
        /// Example: 6 gives Rotate90FlipNone.
        /// </summary>
        public static RotateFlipType GetRotateFlipTypeByExifOrientationData(int orientation) {
            switch (orientation) {
                case 1:
                default:
                    return RotateFlipType.RotateNoneFlipNone;
                case 2:
                    return RotateFlipType.RotateNoneFlipX;
                case 3:
                    return RotateFlipType.Rotate180FlipNone;
                case 4:
                    return RotateFlipType.Rotate180FlipX;
                case 5:
                    return RotateFlipType.Rotate90FlipX;
                case 6:
                    return RotateFlipType.Rotate90FlipNone;
                case 7:
                    return RotateFlipType.Rotate270FlipX;
                case 8:
                    return RotateFlipType.Rotate270FlipNone;
            }
        }

        /// <summary>
        /// Copies from the stream's current position, which is why the caller seeks to the start
        /// first.
        /// </summary>
        private static byte[] ReadFully(Stream input) {
            using (var ms = new MemoryStream()) {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static System.Drawing.Imaging.PropertyItem getCopyrightProperty(this System.Drawing.Image image) {
            if (image.PropertyIdList.Contains(0x8298)) {
                return image.GetPropertyItem(0x8298);
            }
            return null;
        }

        /// <summary>
        /// Each byte becomes one character, so a trailing zero byte turns into a NUL character in
        /// the result. Returns an empty string when the tag is absent.
        /// </summary>
        private static string getCopyright(this System.Drawing.Image image) {
            if (image.PropertyIdList.Contains(0x8298)) {
                System.Drawing.Imaging.PropertyItem pi = image.GetPropertyItem(0x8298);
                string str = "";

                foreach (string s in pi.Value.Select(x => char.ConvertFromUtf32(x)).ToArray()) {
                    str += s;
                }
                return str;
            }
            return "";
        }

        #endregion
    }

    /// <summary>
    /// Filled by ExtractQrCode: Content, Success and SuccessAction are set together on the first
    /// successful decode.
    /// </summary>
    public class QrCodeResult {
        public PdfHelper.ImageDto Image { get; set; }
        public bool Success { get; set; }
        public Exception Exception { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// Value for successful rotation and scale of image
        /// Example values:
        /// rotate_-90_scale_100
        /// rotate_0_scale_25
        /// rotate_-180_scale_50
        /// rotate_-270_scale_100
        /// </summary>
        public string SuccessAction { get; set; }
        /// <summary>
        /// Ordered record of every conversion, decode and rotation step, including failed ones.
        /// </summary>
        public List<string> ActionLog { get; set; }
    }
}
