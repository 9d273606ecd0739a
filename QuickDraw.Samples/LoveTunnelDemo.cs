/*
 * Builds a tap-tempo heart tunnel. BpmMeter turns space-bar taps into a beats-per-minute value.
 * LoveTunnelDemo flies through a tube of heart outlines placed along a curve built from three
 * fractal noise functions. Update advances a beat-scaled clock (currentTime) and a curve parameter
 * (currentPosition); DrawTunnel derives the view from the curve at currentPosition and draws
 * tunnelFrameCount hearts ahead of it, each split between a love and a hate colour, and DrawStars
 * adds a fixed star field. When playIntro is set, the PlayIntro coroutine does all drawing until
 * it finishes, and Update returns early while introIsPlaying is true.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using static QuickDraw.QDraw;
using Color = UnityEngine.Color;

namespace QuickDraw.Samples
{
    static class BpmMeter
    {
        /// <summary>
        /// Starts at 30 and keeps the last computed value, which is returned while fewer than two
        /// beats are queued.
        /// </summary>
        public static float LastBeatsPerMinute { get; private set; } = 30;

        const float MEASUREMENT_PERIOD = 5.0f;
        /// <summary>
        /// Timestamps of taps within the last MEASUREMENT_PERIOD seconds, oldest first.
        /// </summary>
        static readonly Queue<float> beats = new Queue<float>();

        public static void AddBeat()
        {
            float time = Time.unscaledTime;
            beats.Enqueue(time);
            // Peek cannot fail here because the beat just enqueued is never older than the cutoff.
            while (beats.Peek() < time - MEASUREMENT_PERIOD)
                beats.Dequeue();
        }

        public static float CalculateBeatsPerMinute()
        {
            if (beats.Count < 2)
                return LastBeatsPerMinute;

            float periodStart = beats.First();
            float periodEnd = beats.Last();
            // There are Count - 1 intervals over the span from the first tap to the last; for
            // example, taps at 0, 0.5, 1.0 and 1.5 s give 3 / 1.5 * 60 = 120 BPM.
            LastBeatsPerMinute = (beats.Count - 1) / (periodEnd - periodStart) * 60f;
            return LastBeatsPerMinute;
        }
    }

    [ExecuteAlways]
    class LoveTunnelDemo : MonoBehaviour
    {
        public bool playIntro = true;

        [Header("Tunnel")]
        [Range(0, 200)]
        public int tunnelFrameCount = 100;
        public AnimationCurve tunnelOpacityCurve = AnimationCurve.Linear(0, 1, 0, 1);
        [Range(0, 0.05f)]
        public float interFrameStep = 0.02f;
        public float curveScale = 100;
        [Range(0, 1)]
        public float referenceSpeed = 0.2f;

        [Header("Tunnel Noise")]
        [Range(0.01f, 1)]
        public float frequency = 0.2f;
        public float amplitude = 3.4f;
        [Range(1, 4)]
        public int octaves = 2;

        [Header("Heart")]
        [Range(0, 5)]
        public float referenceScale = 0.7f;
        [ColorUsage(false, true)]
        public Color loveColor = Color.red;
        [ColorUsage(false, true)]
        public Color hateColor = Color.blue;
        [Range(0, 1)]
        public float maxColorDeviation = 1.0f;

        [Header("Stars")]
        [Range(0, 10000)]
        public int starCount = 10000;
        public float radius = 1000;
        [Range(0, 2)]
        public float width = 1.0f;
        [Range(0, 20)]
        public float maxPixelWidth = 5;
        [Range(0, 1)]
        public float starsOpacity = 0.5f;

        [Header("Animation")]
        public AnimationCurve heartBeatCurve = AnimationCurve.Constant(0, 0, 1);
        [Space]
        public AnimationCurve loveHateCurve = AnimationCurve.Constant(0, 0, 0);
        [Space]
        public float saturationFrequency = 0.1f;
        public AnimationCurve saturationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [Space]
        public float opacityFrequency = 0.1f;
        public AnimationCurve opacityCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [Space]
        public float lineWidthFrequency = 0.1f;
        public AnimationCurve lineWidthCurve = AnimationCurve.Linear(0, 0, 1, 1);

        public float TunnelFrameCount { get => tunnelFrameCount; set => tunnelFrameCount = (int)value; }

        bool introIsPlaying = false;

        void Start()
        {
            // These QDraw settings are static and affect all later drawing, not only this
            // component; OnDestroy puts MaxPoint3DPixelWidth back to unlimited.
            VisibleThroughObstacles = true;
            DoubleSidedGeometry = true;
            Tint = new Color(1, 1, 1, 0.8f);
            MaxPoint3DPixelWidth = maxPixelWidth;

            if (playIntro)
                StartCoroutine(PlayIntro());
        }

        void OnDestroy() => MaxPoint3DPixelWidth = float.PositiveInfinity;

        const int MIN_HEART_QUALITY = 6;
        const int MAX_HEART_QUALITY = 100;

        /// <summary>
        /// currentTime is a clock that runs at bpm / 60 times real time; currentPosition is the
        /// parameter along the noise curve where the view sits.
        /// </summary>
        float currentTime;
        float currentPosition;
        float currentSpeed;
        readonly SimplexNoise noiseX = new SimplexNoise(0);
        readonly SimplexNoise noiseY = new SimplexNoise(1);
        readonly SimplexNoise noiseZ = new SimplexNoise(2);
        float timeScale = 1;
        float heartScale = 0.4f;
        float beatTimeOffset;
        float bpm = 30;
        float saturation;
        float fillOpacity;
        float lineWidth;

        /// <summary>
        /// Targets and SmoothDamp velocities: tapping changes the targets, and bpm and
        /// beatTimeOffset ease toward them over about 0.2 s.
        /// </summary>
        float targetBpm = 30;
        float targetBpmVelocty;
        float targetBeatTimeOffset;
        float targetBeatTimeOffsetVelocty;

        Vector3 currentUpVector = Vector3.up;
        Vector3 targetUpVector = Vector3.up;
        Vector3 currentForwardVector = Vector3.forward;
        Vector3 targetForwardVector = Vector3.forward;
        Vector3 upVectorVelocity = Vector3.zero;
        Vector3 forwardVectorVelocity = Vector3.zero;

        void Update()
        {
            if (Application.isPlaying)
            {
                // At 60 BPM the clock runs at real speed and at 30 BPM at half speed, so
                // animations driven by currentTime follow the tapped tempo.
                timeScale = bpm / 60;
                currentTime += Time.deltaTime * timeScale;
                // While the intro runs it moves currentPosition itself, so it is not advanced
                // here.
                if (!introIsPlaying)
                    currentPosition += currentSpeed * Time.deltaTime * timeScale;
                bpm = Mathf.SmoothDamp(bpm, targetBpm, ref targetBpmVelocty, 0.2f);
                beatTimeOffset = Mathf.SmoothDamp(beatTimeOffset, targetBeatTimeOffset, ref targetBeatTimeOffsetVelocty, 0.2f);
                ApplyHeartBeatAnimation();
            }

            // The heart-beat scale still updates during the intro, but all other drawing is left
            // to PlayIntro.
            if (introIsPlaying)
                return;

            if (Application.isPlaying)
                ProcessUserInput();

            LineWidth = lineWidth;
            ApplySaturationAnimation(currentTime);
            ApplySolidOpacityAnimation(currentTime);
            ApplyLineWidthAnimation(currentTime);
            DrawTunnel();
            DrawStars(starsOpacity);
        }

        void DrawStars(float opacity)
        {
            // Reseeding with 0 gives the same star positions and colours every frame; it also
            // resets UnityEngine.Random's shared state for any other caller.
            Random.InitState(0);
            for (int i = 0; i < starCount; i++)
            {
                var pos = Random.insideUnitSphere * radius;
                var color = Color.HSVToRGB(Random.value, 0.5f, 1.0f);
                color.a = opacity;
                Point3D(pos, width, color);
            }
        }

        void DrawTunnel()
        {
            void DrawTunnelFrame(float framePosition, float frameOpacity)
            {
                // framePCT is the love share of this heart; adding currentTime makes the split
                // pattern travel along the tunnel.
                var framePCT = loveHateCurve.Evaluate(framePosition + currentTime);
                // deviation lies within plus or minus maxColorDeviation / 2 and is used as a hue
                // offset by ShiftSaturation.
                var deviation = maxColorDeviation * (Mathf.PerlinNoise(framePosition * 0.2f, currentTime * 0.01f) - 0.5f);
                // The vertex count ping-pongs between 6 and 99 with a period of 1 in curve
                // parameter, so hearts gain and lose detail along the tunnel.
                var quality = Mathf.FloorToInt(Remap(0, 1, MIN_HEART_QUALITY, 99, Mathf.PingPong(framePosition * 2, 1)));

                using (Push())
                {
                    var (origin, rotation, _) = GetFrame(framePosition);
                    // Inside the Push() block, the heart's own frame is multiplied onto the view
                    // matrix that DrawTunnel set.
                    Matrix *= Matrix4x4.TRS(origin, rotation, Vector3.one);
                    DrawHeart(quality, heartScale, framePCT, ShiftSaturation(loveColor, deviation), ShiftSaturation(hateColor, deviation), frameOpacity, fillOpacity, fillOpacity);
                }
            };

            var (position, _, scale) = GetFrame(currentPosition);
            // scale is the tangent length divided by curveScale, so dividing by it keeps travel
            // speed roughly even in space; for example, where scale is 2 the parameter advances at
            // 0.1 per unit of currentTime.
            currentSpeed = referenceSpeed / scale;

            // Orientation is taken five frame steps ahead (0.1 with the default interFrameStep)
            // and smoothed over about 0.3 s, so the view turns ahead of bends without jumps.
            var (_, rotationNext, _) = GetFrame(currentPosition + interFrameStep * 5);
            targetUpVector = rotationNext * Vector3.up;
            targetForwardVector = rotationNext * Vector3.forward;

            currentUpVector = Vector3.SmoothDamp(currentUpVector, targetUpVector, ref upVectorVelocity, 0.3f);
            currentForwardVector = Vector3.SmoothDamp(currentForwardVector, targetForwardVector, ref forwardVectorVelocity, 0.3f);
            rotationNext = Quaternion.LookRotation(currentForwardVector, currentUpVector);

            // The inverse of the viewer's transform maps curve points into a space where the
            // viewer sits at the origin, facing +Z.
            Matrix = Matrix4x4.TRS(position, rotationNext, Vector3.one).inverse;

            // Snaps down to a multiple of interFrameStep, so hearts stay at fixed curve positions
            // while the viewer moves; for example, 1.037 with step 0.02 gives 1.02.
            float startFramePosition = currentPosition - currentPosition % interFrameStep;
            int fadePortion = tunnelFrameCount / 10;
            for (int i = 0; i < tunnelFrameCount; i++)
            {
                var framePosition = startFramePosition + i * interFrameStep;
                var localOpacityFwd = tunnelOpacityCurve.Evaluate(Remap(currentPosition, startFramePosition + fadePortion * interFrameStep, 0, 1, framePosition));
                var endFramePosition = currentPosition + (tunnelFrameCount - 1) * interFrameStep;
                var fadeOutStartFramePositon = currentPosition + (tunnelFrameCount - fadePortion) * interFrameStep;
                // Here the from bounds are reversed: the input is 1 at fadeOutStartFramePositon
                // and falls to 0 at endFramePosition. The first and last tenth of the frames fade,
                // and the two fades are multiplied.
                var localOpacityBwd = tunnelOpacityCurve.Evaluate(Remap(endFramePosition, fadeOutStartFramePositon, 0, 1, framePosition));
                var localOpacity = localOpacityFwd * localOpacityBwd;
                DrawTunnelFrame(framePosition, localOpacity);
            }
        }

        void DrawHeart(int vertexCount, float scale, float fillPercent, Color loveColor, Color hateColor, float opacity, float loveFillOpacity, float hateFillOpacity)
        {
            heartShape.Clear();
            heartShape.AddRange(GenerateHeartShape(vertexCount, scale * referenceScale));

            int tVertexCount = heartShape.Count - 3; // So the heart line is always closed
            // Example with vertexCount 100 and fillPercent 0.3: tVertexCount is 97, lVertexCount
            // 29 and hVertexCount 68, so fan triangles with i from 2 to 30 use the love fill and
            // those from 31 to 99 use the hate fill.
            int lVertexCount = Mathf.Clamp(Mathf.RoundToInt(tVertexCount * fillPercent), 0, tVertexCount);
            int hVertexCount = tVertexCount - lVertexCount;
            // Multiplying a Color by a float scales all four channels, alpha included, so opacity
            // dims and fades both the lines and the fills.
            loveColor *= opacity;
            hateColor *= opacity;

            Color hFillColor = MultiplyAlpha(hateColor, hateFillOpacity);
            Color lFillColor = MultiplyAlpha(loveColor, loveFillOpacity);
            // Triangle fan from the first point, the top notch of the heart, over each consecutive
            // pair of outline points; heartShape is a static buffer refilled on every call.
            for (int i = 2; i < heartShape.Count; i++)
            {
                var color = i < lVertexCount + 2 ? lFillColor : hFillColor;
                SolidTriangle(heartShape[0], heartShape[i], heartShape[i - 1], color);
            }

            if (hVertexCount > 0)
            {
                int lineVertexCount = hVertexCount + 2;
                if (lVertexCount == 0)
                    ++lineVertexCount;

                // With the numbers above, the hate line covers points 30 to 99 and the love line
                // points 0 to 30, and they meet at point 30. When one side is empty, the other
                // gets one extra point and spans the whole outline.
                Polyline(heartShape, heartShape.Count - lineVertexCount, lineVertexCount, hateColor);
            }

            if (lVertexCount > 0)
            {
                int lineVertexCount = lVertexCount + 2;
                if (hVertexCount == 0)
                    ++lineVertexCount;

                Polyline(heartShape, 0, lineVertexCount, loveColor);
            }
        }

        /// <summary>
        /// Clamped linear remap; fromMin may exceed fromMax, which reverses the direction, as
        /// DrawTunnel uses for the fade-out.
        /// </summary>
        static float Remap(float fromMin, float fromMax, float toMin, float toMax, float value)
        {
            float localPercent = Mathf.InverseLerp(fromMin, fromMax, value);
            return Mathf.Lerp(toMin, toMax, Mathf.Clamp01(localPercent));
        }

        void ApplyHeartBeatAnimation()
        {
            // Time in beats since beatTimeOffset, so the curve's time 0 lines up with the last
            // tap.
            float localTime = (Time.unscaledTime - beatTimeOffset) * bpm / 60;
            heartScale = heartBeatCurve.Evaluate(localTime) * referenceScale;
        }

        void ApplySaturationAnimation(float t)
        {
            // Each animation samples its own row of Perlin noise (0.2, 10 and 5), so they do not
            // move in step; the matching curve then shapes the noise value.
            float saturationPosition = Mathf.PerlinNoise(t * saturationFrequency, 0.2f);
            saturation = saturationCurve.Evaluate(saturationPosition);
        }

        void ApplySolidOpacityAnimation(float t)
        {
            float fillOpacityPosition = Mathf.PerlinNoise(t * opacityFrequency, 10);
            fillOpacity = opacityCurve.Evaluate(fillOpacityPosition);
        }

        void ApplyLineWidthAnimation(float t)
        {
            float lineWidthPosition = Mathf.PerlinNoise(t * lineWidthFrequency, 5);
            lineWidth = lineWidthCurve.Evaluate(lineWidthPosition);
        }

        Color ShiftSaturation(Color color, float amount)
        {
            // Rotates the hue by amount and replaces saturation with the animated saturation
            // field; value and alpha are kept.
            Color.RGBToHSV(color, out float h, out float _, out float v);
            float s = saturation;
            h = Mathf.Repeat(h + amount, 1);
            Color newColor = Color.HSVToRGB(h, s, v);
            newColor.a = color.a;
            return newColor;
        }

        static Color MultiplyAlpha(Color color, float multiplier)
        {
            var rv = color;
            rv.a *= multiplier;
            return rv;
        }

        static readonly List<Vector3> heartShape = new List<Vector3>();

        static IEnumerable<Vector3> GenerateHeartShape(int count, float scale)
        {
            for (int i = 0; i < count; i++)
            {
                // t spans 0 to 2π inclusive, so the last point repeats the first and the outline
                // closes; count should be at least 2.
                float t = i / (count - 1.0f) * 2 * Mathf.PI;
                // Heart curve mirrored in x; at t = 0 it gives (0, 5), the top notch.
                float x = -16 * Mathf.Pow(Mathf.Sin(t), 3);
                float y = 13 * Mathf.Cos(t) - 5 * Mathf.Cos(2 * t) - 2 * Mathf.Cos(3 * t) - Mathf.Cos(4 * t);
                var point = new Vector3(x, y, 0) * scale;
                yield return point;
            }
        }

        IEnumerator PlayIntro()
        {
            // Outside play mode the coroutine ends at once, so introIsPlaying never gets set.
            if (!Application.isPlaying)
                yield break;

            introIsPlaying = true;

            // Fills saturation, fillOpacity and lineWidth before any tunnel is drawn, since Update
            // skips these while the intro runs; for the same reason, LineWidth stays 20 for the
            // whole intro.
            ApplySaturationAnimation(0);
            ApplySolidOpacityAnimation(0);
            ApplyLineWidthAnimation(0);

            LineWidth = 20;

            yield return new WaitForSecondsRealtime(1);

            // Phase one: 30 units ahead, the outline is drawn in hateColor from 0 to 100%, with a
            // transparent remainder.
            float duration1 = 2;
            float time1 = 0;
            while (time1 <= duration1)
            {
                time1 += Time.deltaTime;
                float pct = time1 / duration1;

                using (Push())
                {
                    Matrix = Matrix4x4.Translate(new Vector3(0, 0, 30));
                    DrawHeart(MAX_HEART_QUALITY, heartScale, pct, hateColor, Color.clear, 1, 0, 0);
                }

                yield return null;
            }

            // Phase two: the unfilled share shrinks from all to none, so the hate fill sweeps
            // around the heart at 0.15 opacity.
            float duration2 = 2;
            float time2 = 0;
            while (time2 <= duration2)
            {
                time2 += Time.deltaTime;
                float pct = time2 / duration2;

                using (Push())
                {
                    Matrix = Matrix4x4.Translate(new Vector3(0, 0, 30));
                    DrawHeart(MAX_HEART_QUALITY, heartScale, 1 - pct, hateColor, hateColor, 1, 0, 0.15f);
                }

                yield return null;
            }

            // Phase three: the love colour and its fill take over from 0 to 100%.
            float duration3 = 2;
            float time3 = 0;
            while (time3 <= duration3)
            {
                time3 += Time.deltaTime;
                float pct = time3 / duration3;

                using (Push())
                {
                    Matrix = Matrix4x4.Translate(new Vector3(0, 0, 30));
                    DrawHeart(MAX_HEART_QUALITY, heartScale, pct, loveColor, hateColor, 1, 0.15f, 0.15f);
                }

                yield return null;
            }

            // Phase four: the heart doubles in size and fades while the tunnel grows from 0 to its
            // set frame count. currentSpeed is reset after DrawTunnel sets it, so nothing moves
            // yet.
            float duration4 = 2;
            float time4 = 0;
            var tmpTunnelFrameCount = tunnelFrameCount;
            while (time4 <= duration4)
            {
                time4 += Time.deltaTime;
                float pct = time4 / duration4;

                using (Push())
                {
                    Matrix = Matrix4x4.TRS(new Vector3(0, 0, 30), Quaternion.identity, Vector3.one * Remap(0, 1, 1, 2, pct));
                    DrawHeart(MAX_HEART_QUALITY, heartScale, 1, loveColor, hateColor, Remap(0, 1, 1, 0, pct), 0.15f, 0.15f);
                }

                tunnelFrameCount = (int)Remap(0, 1, 0, tmpTunnelFrameCount, pct);
                DrawTunnel();

                currentSpeed = 0;

                yield return null;
            }

            float duration5 = 4;
            float time5 = 0;
            while (time5 <= duration5)
            {
                time5 += Time.deltaTime;
                float pct = time5 / duration5;

                DrawTunnel();
                DrawStars(pct * starsOpacity);

                // Ramps speed from 0 toward the value DrawTunnel just computed. currentPosition is
                // advanced here because Update does not advance it during the intro.
                currentSpeed = Remap(0, 1, 0, currentSpeed, pct);
                currentPosition += currentSpeed * Time.deltaTime * timeScale;

                yield return null;
            }

            introIsPlaying = false;
        }

        void ProcessUserInput()
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                BpmMeter.AddBeat();
                targetBpm = BpmMeter.CalculateBeatsPerMinute();
                // The tap resets the beat phase at once, with no smoothing, so the next beat
                // starts at this moment.
                targetBeatTimeOffset = beatTimeOffset = Time.unscaledTime;
                targetBeatTimeOffsetVelocty = 0.0f;
            }

            // The arrow keys nudge the beat phase by 50 ms, eased by SmoothDamp.
            if (Input.GetKeyDown(KeyCode.DownArrow))
                targetBeatTimeOffset -= 0.05f;
            if (Input.GetKeyDown(KeyCode.UpArrow))
                targetBeatTimeOffset += 0.05f;
        }

        Vector3 GetPosition(float t)
        {
            // Each axis uses its own seeded noise generator, and the result is scaled by
            // curveScale.
            float x = noiseX.GetFractalValue(t, 0, octaves, frequency, amplitude);
            float y = noiseY.GetFractalValue(t, 1, octaves, frequency, amplitude);
            float z = noiseZ.GetFractalValue(t, 2, octaves, frequency, amplitude);
            return new Vector3(x, y, z) * curveScale;
        }

        /// <summary>
        /// Central differences with step 0.01: the first derivative here and the second derivative
        /// in GetCurvature.
        /// </summary>
        Vector3 GetTangent(float t) => (GetPosition(t + 0.01f) - GetPosition(t - 0.01f)) / 0.02f;

        Vector3 GetCurvature(float t) => (GetTangent(t + 0.01f) - GetTangent(t - 0.01f)) / 0.02f;

        (Vector3 position, Quaternion rotation, float scale) GetFrame(float t)
        {
            // Forward follows the tangent and up points along the second derivative, so frames
            // lean toward the inside of bends; scale is tangent length per curveScale, used to
            // even out speed.
            var p = GetPosition(t);
            var tangent = GetTangent(t);
            var curvature = GetCurvature(t);
            var rotation = Quaternion.LookRotation(tangent, curvature);
            return (p, rotation, tangent.magnitude / curveScale);
        }
    }
}
