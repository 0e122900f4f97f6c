// Plain stand-in of TextMeshPro (not the real package): the text is held as given, rich-text tags kept.
// Nothing is drawn; the layout (textInfo) is redone by ForceMeshUpdate and at the end of a frame in which the
// text or font size changed: the page count is a plain function of the visible length and the font size
// (about 1000 characters a page at size 36), the links are the <link="id">…</link> tags in order.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro {
	public enum TextAlignmentOptions { Left = 257, Center = 514 }

	public struct TMP_LinkInfo {
		internal string id;
		public string GetLinkID() => id;
	}

	public class TMP_TextInfo {
		public int pageCount;
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
	}

	public abstract class TMP_Text : MaskableGraphic {
		private string shown = "";
		private float size = 36;
		private bool changed;

		public string text { get => shown; set { shown = value ?? ""; changed = true; } }
		public float fontSize { get => size; set { size = value; changed = true; } }
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.Left;
		public int pageToDisplay { get; set; } = 1;
		public TMP_TextInfo textInfo { get; private set; } = new TMP_TextInfo();

		public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => Layout(true);

		internal void Layout(bool force) {
			if (!force && !changed) return;
			changed = false;
			int visible = Regex.Replace(shown, "<[^>]*>", "").Length;
			int perPage = Math.Max(1, (int)(1000 * 36 * 36 / (size * size)));
			textInfo = new TMP_TextInfo {
				pageCount = Math.Max(1, (visible + perPage - 1) / perPage),
				linkInfo = Regex.Matches(shown, "<link=\"?([^\">]*)\"?>").Select(m => new TMP_LinkInfo { id = m.Groups[1].Value }).ToArray()
			};
		}
	}

	public class TextMeshProUGUI : TMP_Text { }

	public static class TMP_TextUtilities {
		// The pointer's x carries the number of the link it is on.
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) {
			int index = (int)position.x;
			return index >= 0 && index < text.textInfo.linkInfo.Length ? index : -1;
		}
	}
}
