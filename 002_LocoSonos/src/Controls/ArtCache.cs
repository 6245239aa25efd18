using System.Runtime.InteropServices.WindowsRuntime;
using LocoSonos.Shell;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;

namespace LocoSonos.Controls;

// The decoded artwork, per art key and size bucket, read from the core through
// AppModel.FetchArtAsync. Used on the UI thread only.
internal static class ArtCache
{
    /// <summary>The decode widths in pixels; a tile takes the smallest that covers it.</summary>
    static readonly int[] Buckets = [64, 128, 256, 512, 1024];

    /// <summary>Past this many decodes the cache starts again, so scrolling a large library
    /// doesn't keep every cover alive.</summary>
    const int Capacity = 600;

    static AppModel? model;
    static readonly Dictionary<(string Key, int Bucket), BitmapImage> images = new();

    public static void Initialize(AppModel app) => model = app;

    /// <summary>The decode width for a tile of size DIPs at this rasterization scale.</summary>
    public static int Bucket(double size, double scale)
    {
        var pixels = size * scale;
        return Buckets.FirstOrDefault(b => b >= pixels, Buckets[^1]);
    }

    /// <summary>The decode for this bucket, else the largest held for the key, else null.</summary>
    public static ImageSource? Cached(string key, int bucket) =>
        images.TryGetValue((key, bucket), out var exact) ? exact
        : images.Where(e => e.Key.Key == key).OrderByDescending(e => e.Key.Bucket).Select(e => e.Value).FirstOrDefault();

    /// <summary>Fetches and decodes the art at the bucket's width; stops, giving null, once
    /// wanted says the requester has moved on.</summary>
    public static async Task<ImageSource?> Load(string key, int bucket, Func<bool> wanted)
    {
        if (images.TryGetValue((key, bucket), out var held)) return held;
        if (model is null || await model.FetchArtAsync(key, (uint)bucket) is not { Length: > 0 } bytes || !wanted()) return null;
        var image = new BitmapImage { DecodePixelWidth = bucket };
        try
        {
            using var stream = new InMemoryRandomAccessStream();
            await stream.WriteAsync(bytes.AsBuffer());
            stream.Seek(0);
            await image.SetSourceAsync(stream);
        }
        catch (Exception)
        {
            // Bytes that don't decode as an image show the placeholder.
            return null;
        }

        if (images.Count >= Capacity) images.Clear();
        images[(key, bucket)] = image;
        return image;
    }

    public static void Clear() => images.Clear();

    /// <summary>Internet art was switched off: every decode goes, since any of them may have come
    /// from the internet; what the speakers hold loads again.</summary>
    public static void ClearInternet() => Clear();
}
