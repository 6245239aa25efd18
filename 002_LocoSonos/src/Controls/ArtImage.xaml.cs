using System;
using System.Threading.Tasks;
using LocoSonos.Ffi.Model;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace LocoSonos.Controls;

// Artwork at the size it is displayed. A BitmapImage is decoded at its full pixel
// size unless handed its intended size, so each tile asks for a bucket fitted to
// its size and scale.
//
// The source is cached per key and bucket: a re-bound tile shows whatever the last
// bind decoded rather than nothing, and a tile already holding the right decode
// keeps it. Otherwise the decode waits a beat, so a bind that a newer one
// supersedes decodes nothing.
public sealed partial class ArtImage : UserControl
{
    /// <summary>
    /// Bumped by every refresh; an await that comes back to a different value belongs to a
    /// superseded bind and must not touch Picture.
    /// </summary>
    int request;

    public ArtImage()
    {
        InitializeComponent();
        // Same accent at two alphas, so the tile reads as accent-tinted behind a missing or
        // loading picture.
        var c = (Windows.UI.Color)Application.Current.Resources["SystemAccentColor"];
        GradientTop.Color = Windows.UI.Color.FromArgb(224, c.R, c.G, c.B);
        GradientBottom.Color = Windows.UI.Color.FromArgb(96, c.R, c.G, c.B);
        Loaded += (_, _) => Refresh();
    }

    public static readonly DependencyProperty ArtKeyProperty =
        DependencyProperty.Register(nameof(ArtKey), typeof(string), typeof(ArtImage), new PropertyMetadata(null, (d, _) => ((ArtImage)d).Refresh()));

    public string ArtKey
    {
        get => (string)GetValue(ArtKeyProperty);
        set => SetValue(ArtKeyProperty, value);
    }

    public static readonly DependencyProperty SourceKindProperty =
        DependencyProperty.Register(nameof(SourceKind), typeof(SourceKind), typeof(ArtImage), new PropertyMetadata(default(SourceKind), (d, _) => ((ArtImage)d).Refresh()));

    public SourceKind SourceKind
    {
        get => (SourceKind)GetValue(SourceKindProperty);
        set => SetValue(SourceKindProperty, value);
    }

    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(ArtImage), new PropertyMetadata(null, (d, _) => ((ArtImage)d).Refresh()));

    public string? Glyph
    {
        get => (string?)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public static readonly DependencyProperty SizeProperty =
        DependencyProperty.Register(nameof(Size), typeof(double), typeof(ArtImage), new PropertyMetadata(44.0, (d, _) => ((ArtImage)d).Refresh()));

    public double Size
    {
        get => (double)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    public static readonly DependencyProperty CornerProperty =
        DependencyProperty.Register(nameof(Corner), typeof(double), typeof(ArtImage), new PropertyMetadata(6.0, (d, _) => ((ArtImage)d).Refresh()));

    public double Corner
    {
        get => (double)GetValue(CornerProperty);
        set => SetValue(CornerProperty, value);
    }

    /// <summary>
    /// Every property change funnels here, so one bind that sets several properties starts several
    /// refreshes; only the last survives the request check.
    /// </summary>
    async void Refresh()
    {
        Width = Height = Size;
        Frame.CornerRadius = new CornerRadius(Corner);
        Placeholder.Glyph = Glyph ?? Ui.Source(SourceKind);
        // Glyph scales with the tile but never below 10: a 44 tile gets 15.4, a 20 tile gets 10.
        Placeholder.FontSize = Math.Max(10, Size * 0.35);

        var mine = ++request;
        var key = ArtKey;
        // No key clears the picture; the request bump above still cancels any decode in flight.
        if (string.IsNullOrEmpty(key))
        {
            Picture.Source = null;
            return;
        }
        // Before the control is in a tree XamlRoot is null and scale 1 is assumed; the Loaded
        // handler refreshes again with the real scale.
        var bucket = ArtCache.Bucket(Size, XamlRoot?.RasterizationScale ?? 1);

        // What the cache holds for this key and bucket, if anything: the right
        // thing to hold until a decode that is worth making is ready.
        Picture.Source = ArtCache.Cached(key, bucket);
        // A held source decoded at exactly this bucket is final, so no delay or load follows.
        if (Picture.Source is BitmapImage held && held.DecodePixelWidth == bucket) return;

        // The decode waits a beat: a decode that a superseding bind cancels is
        // not made, because work on the UI thread is what makes a scroll stutter.
        await Task.Delay(120);
        // Checked after the delay so a bind replaced within 120 ms never starts a load.
        if (mine != request) return;

        // The callback lets the load stop once this request is stale.
        var source = await ArtCache.Load(key, bucket, () => mine == request);
        if (mine == request && source != null) Picture.Source = source;
    }
}
