// Stand-in for Xamarin.FFImageLoading.Forms: CachedImage is a plain Xamarin.Forms.Image here (no download cache).
namespace FFImageLoading.Forms
{
	public class CachedImage : Xamarin.Forms.Image
	{
	}
}
