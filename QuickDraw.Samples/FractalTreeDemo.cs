/*
 * Draws a four-way branching tree with QDraw every frame, with a leaf icon at each branch tip, a
 * Perlin-noise wind sway, and a view that recenters on the tree. Update reseeds Random with the
 * same seed each frame, so branch lengths stay stable from frame to frame, while ChangeSeed picks
 * a new seed, icon hue and color offset about every five seconds in play mode. DrawFractalTree
 * recurses and grows bounds, and the next frame's Update smooth-damps the translation toward the
 * negated center of those bounds.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuickDraw.Samples
{
	[ExecuteAlways]
	class FractalTreeDemo : DemoBase
	{
		[Header("Geometry"), Range(1, 7)]
		public int segments = 6;

		[Range(0, 90)] public float angle = 50;
		[Range(0.1f, 0.5f)] public float minBranchLength = 0.5f;
		[Range(0.5f, 1)] public float maxBranchLength = 0.75f;
		[Range(0, 0.5f)] public float windForce = 0.05f;

		[Header("Lines")]
		public Color lineColor = new Color(0.3f, 0.2f, 0.07f, 1);
		[Range(0, 0.1f)] public float lineWidth3D = 0.03f;

		[Header("Icons")]
		public float colorFrequency = 0.2f;
		[Range(0, 0.2f)] public float iconSize3D = 0.1f;

		public float Segments
		{
			get { return segments; }
			set { segments = (int)value; }
		}

		public float Angle
		{
			get { return angle; }
			set { angle = value; }
		}

		public float WindForce
		{
			get { return windForce; }
			set { windForce = value; }
		}

		public float MinBranchLength
		{
			get { return minBranchLength; }
			set { minBranchLength = value; }
		}

		public float MaxBranchLength
		{
			get { return maxBranchLength; }
			set { maxBranchLength = value; }
		}

		public float LineWidth3D
		{
			get { return lineWidth3D; }
			set { lineWidth3D = value; }
		}

		public float IconSize3D
		{
			get { return iconSize3D; }
			set { iconSize3D = value; }
		}

		Bounds bounds;
		int seed;
		Vector3 targetPosition = new Vector3(0, -1.5f, 0);
		Vector3 velocity = Vector3.zero;
		Color iconColor = Color.yellow;
		float colorOffset;

		void Start()
		{
			QDraw.VisibleThroughObstacles = false;

			if (Application.isPlaying)
				InvokeRepeating("ChangeSeed", 0, 5.017f);
		}

		void ChangeSeed()
		{
			// The seed comes from the current millisecond, so it is one of 1000 possible values.
			seed = DateTime.Now.Millisecond;
			iconColor = Color.HSVToRGB(Random.value, 1, 1);
			colorOffset = Random.value - 0.5f;
		}

		void Update()
		{
			if (Application.isPlaying)
			{
				ControlCamera();

				// The bounds come from the previous frame's traversal, because they are rebuilt
				// further down.
				targetPosition = Vector3.SmoothDamp(targetPosition, -bounds.center, ref velocity, 0.5f);
			}

			// The same seed produces the same Random.Range sequence when the calls come in the
			// same order, so changing segments reshapes the tree.
			Random.InitState(seed);

			QDraw.Matrix = transform.localToWorldMatrix;
			QDraw.Matrix *= Matrix4x4.Translate(targetPosition);

			QDraw.LineWidth3D = lineWidth3D;
			QDraw.PointSize3D = iconSize3D;

			QDraw.SolidCircle(Vector3.zero, Vector3.up, lineWidth3D * 10, new Color(lineColor.r, lineColor.g, lineColor.b, 0.25f));
			QDraw.Wheel(Vector3.zero, Vector3.up, lineWidth3D * 10, 6, lineColor);

			// The origin is always inside the bounds because the traversal starts there.
			bounds = new Bounds(Vector3.zero, Vector3.zero);
			DrawFractalTree(Vector3.zero, Vector3.up, 1);
		}

		void DrawFractalTree(Vector3 fromPosition, Vector3 toPosition, int depth)
		{
			// Depth starts at 1, so segments levels are drawn: segments 6 gives 1 + 4 + ... + 1024
			// = 1365 branches.
			if (depth > segments)
				return;

			var bend = Mathf.PerlinNoise(toPosition.z + Time.time, toPosition.x);

			var previousLength = (toPosition - fromPosition).magnitude;

			// The tip is pushed along z and then rescaled to its previous length, so the wind
			// bends the branch without stretching it.
			toPosition.z += bend * windForce;
			toPosition = fromPosition + (toPosition - fromPosition).normalized * previousLength;

			bounds.Encapsulate(toPosition);

			var lineDirection = toPosition - fromPosition;

			// t runs from 1/segments up to 1, so branches taper to a 10% floor. With segments 6 at
			// depth 3, t is 0.5 and the width is halved.
			var t = depth / (float)segments;

			var lineWidth = lineWidth3D * Mathf.Max(1 - t, 0.1f);
			QDraw.Line3D(fromPosition, toPosition, lineWidth, lineColor);

			Color.RGBToHSV(iconColor, out var h, out var s, out var v);
			h += Mathf.PerlinNoise(toPosition.x * colorFrequency + colorOffset, toPosition.z * colorFrequency + colorOffset);
			h = Mathf.Repeat(h, 1);
			// Brightness scales with depth, so leaves near the root are dark and the outermost
			// ones are at full brightness.
			v *= t;
			var color = Color.HSVToRGB(h, s, v);

			QDraw.Icon3D("chestnut-leaf", toPosition, transform.InverseTransformDirection(Vector3.back), transform.TransformDirection(lineDirection), iconSize3D, color);

			// The four children rotate the parent direction by ±angle about x and about z, each
			// scaled by its own random factor.
			DrawFractalTree(toPosition, toPosition + (Quaternion.Euler(-angle, 0, 0) * lineDirection * Random.Range(minBranchLength, maxBranchLength)), depth + 1);
			DrawFractalTree(toPosition, toPosition + (Quaternion.Euler(angle, 0, 0) * lineDirection * Random.Range(minBranchLength, maxBranchLength)), depth + 1);
			DrawFractalTree(toPosition, toPosition + (Quaternion.Euler(0, 0, -angle) * lineDirection * Random.Range(minBranchLength, maxBranchLength)), depth + 1);
			DrawFractalTree(toPosition, toPosition + (Quaternion.Euler(0, 0, angle) * lineDirection * Random.Range(minBranchLength, maxBranchLength)), depth + 1);
		}
	}
}
