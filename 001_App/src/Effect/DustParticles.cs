/*
 * Keeps an attached ParticleSystem in step with a box size, an emission count and a time scale.
 * Start calls Refresh, which pushes every setting to the particle modules. The TimeScale setter
 * applies speed and emission at once. Size and Count only take effect on the next Refresh.
 */
using Common;
using Common.Unity;
using Common.Unity.Attributes;
using UnityEngine;

namespace App.Effect
{
	[RequireComponent(typeof(ParticleSystem))]
	public class DustParticles : AbstractComponent
	{
		[SerializeField]
		private Vector2 size = Vector2.one;
		public Vector2 Size
		{
			get => size;
			set => size = value;
		}

		[SerializeField]
		private int count = 4;
		public int Count
		{
			get => count;
			set => count = value;
		}

		/// <summary>
		/// Starts at 1. Values at or below 0.001 switch emission off while particles already alive
		/// keep being simulated at that speed.
		/// </summary>
		private float _timeScale = 1.0f;

		public float TimeScale
		{
			get => _timeScale;
			set
			{
				_timeScale = value;
				if (particleSystem)
				{
					var main = particleSystem.main;
					main.simulationSpeed = _timeScale;

					var emission = particleSystem.emission;
					emission.enabled = _timeScale > 0.001;
				}
			}
		}

		[Autowired]
		private ParticleSystem particleSystem;

		private void Start()
		{
			Refresh();
		}

		public virtual void Refresh()
		{
			if (particleSystem)
			{
				var main = particleSystem.main;
				main.simulationSpeed = _timeScale;

				var shape = particleSystem.shape;
				// The box depth reuses size.y, so a size of (4, 2) gives a shape scale of (4, 2,
				// 2).
				shape.scale = new Vector3(size.x, size.y, size.y);

				var emission = particleSystem.emission;
				// A constant rate, so Count 4 emits about four particles per second.
				emission.rateOverTime = new ParticleSystem.MinMaxCurve(count);
				emission.enabled = _timeScale > 0.001;
			}
		}
	}
}
