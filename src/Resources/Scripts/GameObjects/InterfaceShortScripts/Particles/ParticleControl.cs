/*
 * Keeps a static list of particle systems gathered from objects and their children, so all of them
 * can be stopped and cleared, or played, at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Resources.Scripts.GameObjects.InterfaceShortScripts.Particles {
	public class ParticleControl {

		private static List<ParticleSystem> particles = new List<ParticleSystem>();

		public static void addParticlesToControl(GameObject gameObject) {
			if (gameObject == null) {
				return;
			}
			var components = gameObject.GetComponentsInChildren<ParticleSystem>();
			foreach (var component in components) {
				particles.Add(component);
			}
		}

		public static void stopEmitting() {
			// Drops entries whose objects were destroyed, which Unity's null check treats as null.
			particles.RemoveAll(ps => ps == null);
			particles.ForEach(ps => {
				ps.Stop();
				ps.Clear();
			});
		}

		public static void startEmitting() {
			particles.RemoveAll(ps => ps == null);
			particles.ForEach(ps => {
				ps.Play();
			});
		}
	}
}
