// Stand-in for UnityEngine's Canvas (headless: the only layout there is, is that of the content size fitters; see README).
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		// Fits each active ContentSizeFitter to its text now.
		public static void ForceUpdateCanvases()
		{
			foreach (var g in Headless.objects.ToArray())
				if (g.activeInHierarchy)
					foreach (var c in g.components)
						if (c is UI.ContentSizeFitter fitter)
							fitter.Fit();
		}
	}
}
