/*
 * Standard MIME type strings for content headers: five image formats, then PDF and the generic
 * octet-stream type for binary data of no stated type.
 */
namespace cyvivan.Connect.ServiceModel;

public static class ImageConstants
{
    public const string CONTENT_IMAGE_JPEG = "image/jpeg";
    public const string CONTENT_IMAGE_PNG = "image/png";
    public const string CONTENT_IMAGE_BMP = "image/bmp";
    public const string CONTENT_IMAGE_GIF = "image/gif";
    public const string CONTENT_IMAGE_TIFF = "image/tiff";
    public const string CONTENT_APP_PDF = "application/pdf";
    public const string CONTENT_APP_OCTETSTREAM = "application/octet-stream";
}
