using UnityEngine;
using UnityEngine.UI;

namespace Resources.Scripts.GameObjects.InterfaceShortScripts {

/// <summary>
/// Скрипт ко всем сеткам инвентаря, меняет <c>cellSize</c> для сеток в зависимости от разрешения, 
/// значения устанавливаются так, чтобы первые два столбца занимали все пространство панели, как по ширине, так и по высоте 
/// </summary>
	[RequireComponent(typeof(GridLayoutGroup))]
	public class GridLayourColumnSizeUpdater : MonoBehaviour {

		//Коэфициент соотношения высоты ячейки к ее ширине
		static float heighToWidthKoef = 1.2131945f;
	
		void Start () {
			var layoutGroup = this.gameObject.GetComponent<GridLayoutGroup>();
			var columnCount = layoutGroup.constraintCount;
			RectOffset padding = layoutGroup.padding;
			var spacing = layoutGroup.spacing;
			// Sizing follows the canvas named "CanvasMain", not this grid's own parent.
			float panelWidth = GameObject.Find("CanvasMain").GetComponent<RectTransform>().rect.width;
			// Splits the canvas width across constraintCount columns after padding and gaps.
			// Example: width 720, padding 20+20, spacing 10, two columns gives (720-40-10)/2 =
			// 335.
			float xKoef = (panelWidth - padding.left - padding.right - spacing.x * (columnCount - 1)) / columnCount;
			// Height keeps the fixed ratio to width: 335 gives about 406.4.
			float yKoef = xKoef * heighToWidthKoef;
			layoutGroup.cellSize = new Vector2(xKoef, yKoef);
		}
	}
}
