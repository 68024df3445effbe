using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using TMPro;

namespace GameCommon {
	public static class ColourUtils {

		/// <summary>
		/// Converts Color32 value to a hex value, including alpha.
		/// </summary>
		/// <param name="color">Colour.</param>
		public static string ColourToHex(Color32 color) {
			// Output is in RGBA order. For example, opaque red (255,0,0,255) gives "FF0000FF".
			string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
			return hex;
		}

		/// <summary>
		/// Converts a hex string to Color value. Alpha is read when eight digits are given, otherwise it is opaque.
		/// </summary>
		/// <param name="hex">Hex string.</param>
		public static Color HexToColour(string hex) {
			// Both prefixes are stripped, so "#FF8800", "0xFF8800" and "FF8800" parse the same. At
			// least six digits are required or Substring throws.
			hex = hex.Replace ("0x", string.Empty);
			hex = hex.Replace ("#", string.Empty);
			byte a = 255;
			byte r = byte.Parse(hex.Substring (0, 2), NumberStyles.HexNumber);
			byte g = byte.Parse(hex.Substring (2, 2), NumberStyles.HexNumber);
			byte b = byte.Parse(hex.Substring (4, 2), NumberStyles.HexNumber);
			if (hex.Length == 8) {
				a = byte.Parse (hex.Substring (6, 2), NumberStyles.HexNumber);
			}

			return new Color32 (r, g, b, a);
		}

		/// <summary>
		/// Color is a struct, so this overload replaces the caller's variable.
		/// </summary>
		public static void ChangeAlpha(ref Color c, float alpha) {
			c = ChangeAlpha(c, alpha);
		}

		public static Color ChangeAlpha(Color c, float alpha) {
			return new Color(c.r, c.g, c.b, alpha);
		}

		public static void ChangeAlpha(Object graphic, float alpha) {
			// The cast throws for an Object that is not a Component. A missing Graphic is ignored.
			Graphic g = ((Component)graphic).GetComponent<Graphic>();
			if(!g) { return; }

			g.color = ChangeAlpha(g.color, alpha);
		}

		/// <summary>
		/// Changes the substring colour whilst retaining the format of the TMPro formatting.
		/// </summary>
		/// <param name="passage">Passage.</param>
		/// <param name="highlightText">Highlight text.</param>
		/// <param name="newColour">New colour.</param>
		public static void ChangeTMPSubstringColour(TextMeshProUGUI passage, string highlightText, Color32 newColour) {
			Color32 colour = newColour;

			TMP_TextInfo passageInfo = passage.textInfo;
			// The index is taken in the parsed text, with tags removed, to match characterInfo
			// positions. Only the first occurrence is coloured.
			int startIndex = passage.GetParsedText().IndexOf (highlightText);
			if(startIndex < 0) { return; }
			int length = highlightText.Length;

			for(int i = startIndex; i < startIndex + length; i++){
				int materialIndex = passageInfo.characterInfo[i].materialReferenceIndex;
				int vertexIndex = passageInfo.characterInfo[i].vertexIndex;

				Color32[] vertexColours = passageInfo.meshInfo[materialIndex].colors32;

				// Each character's quad has four vertices, starting at vertexIndex.
				vertexColours [vertexIndex + 0] = colour;
				vertexColours [vertexIndex + 1] = colour;
				vertexColours [vertexIndex + 2] = colour;
				vertexColours [vertexIndex + 3] = colour;

				passage.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
			}
		}
	}
}
