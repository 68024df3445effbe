// Stand-in for TextMeshPro's TMP_Settings, TMP_FontAsset and FaceInfo (the pre-2.0 API the game uses; see README).
namespace TMPro
{
	public static class TMP_Settings
	{
		public static TMP_FontAsset defaultFontAsset { get; } = new TMP_FontAsset();
	}

	public class TMP_FontAsset
	{
		public FaceInfo fontInfo = new FaceInfo();
	}

	public class FaceInfo
	{
		public float LineHeight;
	}
}
