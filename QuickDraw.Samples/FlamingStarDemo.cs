/*
 * Simulates a field of particles, each drawn as a short colored line that drifts through a 3D
 * simplex-noise flow field, and hands the whole line buffer to QDraw every frame in play mode.
 * OnEnable allocates four persistent native arrays of length count and seeds them, and OnDisable
 * disposes them. Each frame Update advances the clock, recolors, runs ParticleJob in parallel over
 * every line, waits for it, and then draws the lines with either world-space or screen-space
 * widths. While paused, the setters rerun the job with a zero time step so that setting changes
 * still show up.
 */
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;

namespace QuickDraw.Samples
{
	[ExecuteAlways]
	class FlamingStarDemo : DemoBase
	{
		public bool IsPaused
		{
			get { return isPaused; }
			set { isPaused = value; }
		}

		public bool UseWorldSpaceWidth
		{
			get { return useWorldSpaceWidth; }
			set
			{
				useWorldSpaceWidth = value;

				// A zero time step recomputes widths, colors and end points without moving any
				// particle.
				if (isPaused)
					RecalculateParticles(0);
			}
		}

		public float SimulationSpeed
		{
			get { return simulationSpeed; }
			set
			{
				simulationSpeed = value;

				if (isPaused)
					RecalculateParticles(0);
			}
		}

		public float LineWidth
		{
			get { return lineStartWidth; }
			set
			{
				lineStartWidth = value;

				if (isPaused)
					RecalculateParticles(0);
			}
		}

		public float LineWidth3D
		{
			get { return lineStartWidth3D; }
			set
			{
				lineStartWidth3D = value;

				if (isPaused)
					RecalculateParticles(0);
			}
		}

		[Header("General")]

		public int count = 100_000;
		public float particleLifetime = 15;
		[Range(0, 0.5f)] public float lineLength = 0.2f;
		[Range(0, 5)] public float lineStartWidth = 3;
		[Range(0, 0.01f)] public float lineStartWidth3D = 0.003f;
		public bool useWorldSpaceWidth = true;
		public float noiseFrequencyMax = 4;
		public float noiseFrequencyChangeSpeed = 0.1f;
		public float particleSpeedMin = 0.5f;
		public float particleSpeedMax = 4;
		[Range(0, 5)] public float lineEndWidth;
		[Range(0, 0.01f)] public float lineEndWidth3D;
		[Range(0, 1)] public float simulationSpeed = 1;

		[Header("Dynamics")]
		public float noiseFrequencyMin;
		[Space] public bool isPaused;

		[Header("Colors")]
		public float fastSpeed = 0.2f;
		public float slowSpeed = 0.05f;
		public float colorChangeSpeed = 0.01f;

		internal static readonly SimplexNoise noiseX = new SimplexNoise(1);
		internal static readonly SimplexNoise noiseY = new SimplexNoise(2);
		internal static readonly SimplexNoise noiseZ = new SimplexNoise(3);

		NativeArray<Line> lines;
		NativeArray<Vector3> startPositions;
		NativeArray<float> speeds;
		NativeArray<float> lifetimes;

		Color fastColor;
		Color slowColor;
		float currentTime;

		void Start()
		{
			if (Application.isMobilePlatform)
				count /= 10;
		}

		void Update()
		{
			if (!Application.isPlaying)
				return;

			// Pausing gives a zero delta, which freezes currentTime and therefore the color and
			// noise-frequency drift too.
			var deltaTime = isPaused ? 0 : Time.deltaTime * simulationSpeed;

			currentTime += deltaTime;

			ControlCamera();
			ChangeColors();

			QDraw.Matrix = transform.localToWorldMatrix;

			if (!isPaused)
				RecalculateParticles(deltaTime);

			// The raw pointer reads the buffer that the job just filled, and the buffers exist
			// only in play mode, which matches the early return above.
			unsafe
			{
				if (useWorldSpaceWidth)
					QDraw.Lines3D(count, (Line*)lines.GetUnsafeReadOnlyPtr());
				else
					QDraw.Lines(count, (Line*)lines.GetUnsafeReadOnlyPtr());
			}
		}

		void ChangeColors()
		{
			var t = currentTime * colorChangeSpeed;

			var hueSlow = Mathf.PerlinNoise(t, 0);
			// The fast hue sits roughly opposite the slow hue: 0.5 plus up to about 0.2 of noise,
			// wrapped into [0, 1). For example, a slow hue of 0.7 with noise 0.5 gives 1.3, which
			// wraps to 0.3.
			var hueFast = Mathf.Repeat(hueSlow + 0.5f + 0.2f * Mathf.PerlinNoise(0, t), 1);

			slowColor = Color.HSVToRGB(hueSlow, 1, 1);
			fastColor = Color.HSVToRGB(hueFast, 1, 1);
		}

		unsafe void RecalculateParticles(float deltaTime)
		{
			// The noise frequency wanders between its min and max through Perlin noise over time,
			// and the width pair is picked to match the current draw mode.
			var job = new ParticleJob
			{
				lines = (Line*)lines.GetUnsafePtr(),
				lifetimes = (float*)lifetimes.GetUnsafePtr(),
				startPositions = (Vector3*)startPositions.GetUnsafeReadOnlyPtr(),
				speeds = (float*)speeds.GetUnsafeReadOnlyPtr(),
				initialLifetime = particleLifetime,
				dt = deltaTime,

				frequency = Mathf.Lerp(noiseFrequencyMin, noiseFrequencyMax, Mathf.PerlinNoise(currentTime * noiseFrequencyChangeSpeed, 0)),

				speedMin = particleSpeedMin,
				speedMax = particleSpeedMax,

				min = slowSpeed,
				max = fastSpeed,
				minColor = slowColor,
				maxColor = fastColor,
				startWidth = useWorldSpaceWidth ? lineStartWidth3D : lineStartWidth,
				endWidth = useWorldSpaceWidth ? lineEndWidth3D : lineEndWidth,

				length = lineLength
			};

			// The job runs in batches of 100 indices, and Complete blocks so the buffer is
			// finished before Update draws it.
			var h = job.Schedule(lines.Length, 100);
			h.Complete();
		}

		void OnEnable()
		{
			if (!Application.isPlaying)
				return;

			startPositions = new NativeArray<Vector3>(count, Allocator.Persistent);
			lines = new NativeArray<Line>(count, Allocator.Persistent);
			speeds = new NativeArray<float>(count, Allocator.Persistent);
			lifetimes = new NativeArray<float>(count, Allocator.Persistent);

			// Stretches the unit sphere along x and z by the aspect ratio, so 1920x1080 gives
			// about 1.78.
			var scale = new Vector3(Screen.width / (float)Screen.height, 1, Screen.width / (float)Screen.height);

			for (var i = 0; i < count; ++i)
			{
				startPositions[i] = Vector3.Scale(Random.onUnitSphere, scale);
				// Random starting lifetimes stagger the respawns, so the particles don't all reset
				// together.
				lifetimes[i] = Random.Range(0, particleLifetime);
				// Stores a 0 to 1 factor that the job lerps between speedMin and speedMax, so
				// later changes to either bound affect existing particles.
				speeds[i] = Random.value;
			}
		}

		void OnDisable()
		{
			if (!Application.isPlaying)
				return;

			startPositions.Dispose();
			lines.Dispose();
			speeds.Dispose();
			lifetimes.Dispose();
		}
	}

	/// <summary>
	/// Each index reads and writes only its own elements, which lets the batches run in parallel
	/// over raw pointers.
	/// </summary>
	unsafe struct ParticleJob : IJobParallelFor
	{
		[NativeDisableUnsafePtrRestriction] public Line* lines;
		[NativeDisableUnsafePtrRestriction] public float* lifetimes;
		[NativeDisableUnsafePtrRestriction] public Vector3* startPositions;
		[NativeDisableUnsafePtrRestriction] public float* speeds;
		public float initialLifetime;
		public float dt;
		public float frequency;
		public float speedMin;
		public float speedMax;
		public float min;
		public float max;
		public Color32 minColor;
		public Color32 maxColor;

		public float length;

		public float startWidth;
		public float endWidth;

		public void Execute(int index)
		{
			var line = lines + index;
			var lifetime = lifetimes + index;

			*lifetime -= dt;

			// An expired particle jumps back to its start position and gets a full lifetime.
			if (*lifetime < 0)
			{
				line->start = startPositions[index];
				*lifetime = initialLifetime;
			}

			// Three separately seeded noise fields, sampled at the same scaled point, give the
			// three components of the flow direction.
			var p = line->start * frequency;
			var x = FlamingStarDemo.noiseX.GetValue(p.x, p.y, p.z);
			var y = FlamingStarDemo.noiseY.GetValue(p.x, p.y, p.z);
			var z = FlamingStarDemo.noiseZ.GetValue(p.x, p.y, p.z);

			var direction = new Vector3(x, y, z);

			var speed = Mathf.LerpUnclamped(speedMin, speedMax, speeds[index]);
			line->start += direction * speed * dt;
			// The tail trails behind the head along the flow. The noise vector isn't normalized,
			// so the tail length also grows with its magnitude.
			line->end = line->start - direction * length;

			// Color follows the magnitude of the noise vector, not the actual speed, and the value
			// is clamped to [0, 1]. With min 0.05 and max 0.2, a magnitude of 0.125 gives t = 0.5.
			var t = Mathf.InverseLerp(min, max, direction.magnitude);
			var color = Color32.LerpUnclamped(minColor, maxColor, t);

			line->startColor = color;
			line->endColor = color;

			line->startWidth = startWidth;
			line->endWidth = endWidth;
		}
	}
}
