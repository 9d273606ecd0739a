/*
 * Produces smooth, repeatable 3D noise from a seeded permutation table, which is filled once in
 * the constructor and then only read. GetValue skews the point onto a grid of tetrahedra, finds
 * the four corners of the one that holds it, and sums a gradient contribution from each corner.
 * GetFractalValue and its 2D overload add several GetValue samples at rising frequency.
 */
namespace QuickDraw.Samples
{
    // Seeded 3D simplex noise in [-1, 1]. Nothing changes after construction, so jobs may call it from several threads.
    internal class SimplexNoise
    {
        private const float F3 = 1f / 3f;
        private const float G3 = 1f / 6f;

        /// <summary>
        /// Twelve gradients, one toward each edge midpoint of a cube; Corner picks one by hash %
        /// 12.
        /// </summary>
        private static readonly int[,] gradients =
        {
            {1, 1, 0}, {-1, 1, 0}, {1, -1, 0}, {-1, -1, 0},
            {1, 0, 1}, {-1, 0, 1}, {1, 0, -1}, {-1, 0, -1},
            {0, 1, 1}, {0, -1, 1}, {0, 1, -1}, {0, -1, -1}
        };

        /// <summary>
        /// The table has 512 entries so that chained lookups stay in range: a wrapped coordinate
        /// plus its offset reaches 256, and adding a table value of up to 255 gives at most 511.
        /// </summary>
        private readonly int[] permutation = new int[512];

        public SimplexNoise(int seed)
        {
            var random = new System.Random(seed);
            for (int i = 0; i < 256; i++)
            {
                permutation[i] = i;
            }

            // Fisher–Yates shuffle: each slot swaps with a random slot at or below it, so the same
            // seed gives the same table.
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1);
                (permutation[i], permutation[j]) = (permutation[j], permutation[i]);
            }

            for (int i = 0; i < 256; i++)
            {
                permutation[i + 256] = permutation[i];
            }
        }

        public float GetValue(float x, float y, float z)
        {
            // Skew to the simplex grid, find the cell and the simplex of the point within it.
            float s = (x + y + z) * F3;
            int i = Floor(x + s), j = Floor(y + s), k = Floor(z + s);
            float t = (i + j + k) * G3;
            float x0 = x - (i - t), y0 = y - (j - t), z0 = z - (k - t);

            int i1, j1, k1, i2, j2, k2;
            // Steps from the cell origin along the largest offset first; e.g. x0 = 0.5, y0 = 0.3,
            // z0 = 0.1 gives (1,0,0) as the second corner and (1,1,0) as the third.
            if (x0 >= y0)
            {
                if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
                else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
                else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
            }
            else
            {
                if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
                else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
                else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            }

            int ii = i & 255, jj = j & 255, kk = k & 255;
            // Each further corner is one more grid step away, and each step unskews by G3, which
            // gives the G3, 2*G3 and 3*G3 terms.
            float n = Corner(ii, jj, kk, x0, y0, z0)
                      + Corner(ii + i1, jj + j1, kk + k1, x0 - i1 + G3, y0 - j1 + G3, z0 - k1 + G3)
                      + Corner(ii + i2, jj + j2, kk + k2, x0 - i2 + 2 * G3, y0 - j2 + 2 * G3, z0 - k2 + 2 * G3)
                      + Corner(ii + 1, jj + 1, kk + 1, x0 - 1 + 3 * G3, y0 - 1 + 3 * G3, z0 - 1 + 3 * G3);

            // Scaled to fill [-1, 1].
            return System.Math.Clamp(32f * n, -1f, 1f);
        }

        // Octaves summed; each doubles the frequency and halves the amplitude.
        public float GetFractalValue(float x, float y, float z, int octaves, float frequency, float amplitude)
        {
            float sum = 0;
            // E.g. 3 octaves from frequency 0.5 and amplitude 1 sample at 0.5, 1 and 2 with
            // weights 1, 0.5 and 0.25, so the sum stays within [-1.75, 1.75]; 0 octaves gives 0.
            for (int i = 0; i < octaves; i++)
            {
                sum += GetValue(x * frequency, y * frequency, z * frequency) * amplitude;
                frequency *= 2;
                amplitude *= 0.5f;
            }

            return sum;
        }

        public float GetFractalValue(float x, float y, int octaves, float frequency, float amplitude)
        {
            return GetFractalValue(x, y, 0, octaves, frequency, amplitude);
        }

        private float Corner(int i, int j, int k, float x, float y, float z)
        {
            // A corner farther than sqrt(0.6) from the point adds nothing, and nearer corners fade
            // with the fourth power of t.
            float t = 0.6f - x * x - y * y - z * z;
            if (t < 0)
            {
                return 0;
            }

            int g = permutation[i + permutation[j + permutation[k]]] % 12;
            t *= t;
            return t * t * (gradients[g, 0] * x + gradients[g, 1] * y + gradients[g, 2] * z);
        }

        /// <summary>
        /// Uses Math.Floor rather than a cast, because a cast truncates toward zero: -0.5 must fall
        /// in cell -1, not 0.
        /// </summary>
        private static int Floor(float f)
        {
            return (int)System.Math.Floor(f);
        }
    }
}
