// Stand-in for Xamarin.FFImageLoading.Forms (not served here): CachedImage, a view holding an image source and aspect.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// Only holds Source and Aspect: nothing is downloaded, decoded or cached here, unlike
    /// FFImageLoading.
    /// </summary>
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }
}
