// Stand-in for UnityEngine's CanvasRenderer (headless: keeps the colour; see README).
namespace UnityEngine
{
	public class CanvasRenderer : Component
	{
		Color color = Color.white;

		public Color GetColor() => color;
		public void SetColor(Color color) => this.color = color;
		public float GetAlpha() => color.a;
		public void SetAlpha(float alpha) => color.a = alpha;
	}
}
