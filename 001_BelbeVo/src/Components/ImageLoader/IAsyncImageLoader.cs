/*
 * Decodes raw image bytes into a WPF BitmapImage asynchronously, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace BelbeVo.Components.ImageLoader
{
	public interface IAsyncImageLoader
	{
		Task<BitmapImage> DecodeImageAsync(byte[] data, CancellationToken ct = default);
	}
}
