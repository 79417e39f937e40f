/*
 * Maps MMS content-type strings to file extensions. The recognised MIME types are held as
 * constants that also serve as the labels of the extension switch.
 */
namespace BelbeVo.Components.Util
{
    public class ContentTypeHelpers
    {
        // Well-known MMS content types.
        public const string ApplicationSmilContentType = "application/smil";
        public const string TextXvCardContentType = "text/x-vcard";

        // Image content types.
        public const string ImageJpegContentType = "image/jpeg";
        /// <summary>
        /// The nonstandard "image/jpg" spelling sits beside image/jpeg, and both map to the same
        /// "jpg" extension.
        /// </summary>
        public const string ImageJpgContentType = "image/jpg";
        public const string ImagePngContentType = "image/png";
        public const string ImageGifContentType = "image/gif";
        public const string ImageBmpContentType = "image/bmp";
        public const string ImageTiffContentType = "image/tiff";
        public const string ImageWebpContentType = "image/webp";
        public const string ImageHeicContentType = "image/heic";
        public const string ImageHeifContentType = "image/heif";
        public const string ImageAvifContentType = "image/avif";

        // Audio and video content types.
        public const string Audio3GpContentType = "audio/3gpp";
        public const string VideoMp4ContentType = "video/mp4";

        public static string GetExtensionFromContentType(string contentType)
        {
            // The input is lowered before it is matched against the lowercase constants, so
            // "IMAGE/JPG" matches and yields "jpg". A null contentType throws here, so callers
            // must pass text. Parameters such as "image/png; name=a" are not stripped and fall
            // through to the default.
            switch (contentType.ToLower())
            {
                case ImageJpegContentType:
                case ImageJpgContentType: return "jpg";
                case ImagePngContentType: return "png";
                case ImageGifContentType: return "gif";
                case ImageBmpContentType: return "bmp";
                case ImageTiffContentType: return "tiff";
                case ImageWebpContentType: return "webp";
                case ImageHeicContentType: return "heic";
                case ImageHeifContentType: return "heif";
                case ImageAvifContentType: return "avif";
                case TextXvCardContentType: return "vcf";
                case Audio3GpContentType: return "3gp";
                case VideoMp4ContentType: return "mp4";
                // Any unlisted type returns null, including ApplicationSmilContentType, which has
                // no case, and the caller supplies its own fallback.
                default: return null;
            }
        }
    }
}
