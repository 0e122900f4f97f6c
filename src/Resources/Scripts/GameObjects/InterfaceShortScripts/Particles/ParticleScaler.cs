using Assets.Resources.Scripts.Controls;
using UnityEngine;

namespace Resources.Scripts.GameObjects.InterfaceShortScripts.Particles {

	/// <summary>
	/// Скачет размер всех партиклов под размер экрана.
	/// Нужно, потому что нет инструментов безболезных для скейла партиклов.
	/// Вызвает сильное замедление на старте.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class ParticleScaler : MonoBehaviour {

		void FixedUpdate() {
			// Rescales every fixed step except while the interface is loading.
			if (!InterfaceControl.loading) {
				scaleAllParticles();
			}
		}

		private void scaleAllParticles() {
			var currentRect = this.gameObject.GetComponent<RectTransform>();
			var rect = RectTransformUtility.PixelAdjustRect(currentRect, SceneControl.getMainSceneCanvas().GetComponent<Canvas>());
			// Scale is 1 when the rect is 632 pixels; a 316-pixel wide rect gives 0.5 on x.
			var xScale = rect.width / 632;
			var yScale = rect.height / 632;
			for (int i = 0; i < this.transform.childCount; i++) {
				this.transform.GetChild(i).GetComponent<RectTransform>().localScale = new Vector3(xScale, yScale);
			} 
		}
	}
}
