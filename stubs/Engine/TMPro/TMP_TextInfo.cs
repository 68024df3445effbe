// Stand-in for TextMeshPro's TMP_TextInfo and the character and mesh data it holds (see README).
using UnityEngine;

namespace TMPro
{
	public class TMP_TextInfo
	{
		public TMP_CharacterInfo[] characterInfo;
		public TMP_MeshInfo[] meshInfo;

		// One quad of four vertices a character shown, all in the one mesh of the font's material.
		internal TMP_TextInfo(int characterCount)
		{
			characterInfo = new TMP_CharacterInfo[characterCount];
			for (int i = 0; i < characterCount; i++)
				characterInfo[i].vertexIndex = i * 4;
			meshInfo = new[] { new TMP_MeshInfo { colors32 = new Color32[characterCount * 4] } };
		}
	}

	public struct TMP_CharacterInfo
	{
		public int materialReferenceIndex;
		public int vertexIndex;
	}

	public struct TMP_MeshInfo
	{
		public Color32[] colors32;
	}

	public enum TMP_VertexDataUpdateFlags
	{
		Colors32 = 16,
	}
}
