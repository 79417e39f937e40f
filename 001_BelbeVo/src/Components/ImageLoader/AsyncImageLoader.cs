/*
 * Decodes a byte array into a WPF bitmap on a thread-pool thread and returns it frozen, through a
 * shared singleton instance. Cancellation is checked only before decoding begins.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace BelbeVo.Components.ImageLoader;

public class AsyncImageLoader : IAsyncImageLoader
{
    public static AsyncImageLoader Instance { get; } = new();

    public Task<BitmapImage> DecodeImageAsync(byte[] data, CancellationToken ct = default) => 
        Task.Run(() =>
        {
            ct.ThrowIfCancellationRequested();
            using var ms = new MemoryStream(data);

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad makes EndInit read the whole stream, so disposing the MemoryStream at the end
            // of the lambda leaves the bitmap with its data.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = ms;
            bitmap.EndInit();
            bitmap.Freeze(); // Makes it usable from UI thread

            return bitmap;
        }, ct);
}
