using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace QuickDraw.Samples
{
    // Update the vector field data based on animation
    struct FieldArrowsJob : IJobParallelFor
    {
        /// <summary>
        /// Each cell writes two lines, at 2*index and 2*index+1, outside its own index. The array
        /// must hold 2 * cellCount² lines.
        /// </summary>
        [WriteOnly, NativeDisableParallelForRestriction]
        public NativeArray<Line> vectors;

        public float areaSize;
        public int cellCount;
        public float time;
        public float frequency;
        public float fieldOpacity;
        public float vectorLength;
        public float arrowWidth;
        public float arrowHeadWidth;

        public void Execute(int index)
        {
            // Calculate the cell row and column
            int row = index / cellCount;
            int column = index % cellCount;
            // Dividing by cellCount-1 puts the first and last rows exactly on ±areaSize/2. With 11
            // cells and size 10, row 5 gives 0. cellCount must be at least 2.
            float x = areaSize * (row / (cellCount - 1f) - 0.5f);
            float z = areaSize * (column / (cellCount - 1f) - 0.5f);
            Vector2 pos = new Vector2(x, z);

            // Get the value of the field at the given position
            Vector2 value = VectorFieldDemo.GetVectorFieldValue(pos, frequency, time);
            float magnitude = value.magnitude;

            // Calculate the color based on the magnitude
            Color color = VectorFieldDemo.gradientStatic.Evaluate(Mathf.InverseLerp(0, 1, magnitude));
            color.a = fieldOpacity;

            // Extrude the 2D field to 3D and normalize it, so it is not longer than the arbitrary max length
            Vector3 val = new Vector3(value.x * 0.5f, 0, value.y * 0.5f) / magnitude * vectorLength;

            // Define the arrow using vertex data
            Vector3 pos1 = new Vector3(pos.x, 0, pos.y);
            Vector3 pos2 = pos1 + val;
            Vector3 pos3 = pos2 + val;
            vectors[2 * index] = new Line(pos1, pos2, arrowWidth, color);
            // The second half is the head, drawn with the head width.
            vectors[2 * index + 1] = new Line(pos2, pos3, arrowHeadWidth, 0, color);
        }
    }
    
    // Update the position and color of the particles, by progressing it according to the vector field and killing +
    // respawning them if they are out of bound
    struct FieldParticlesJob : IJobParallelFor
    {
        public NativeArray<Vector3> particles;
        public NativeArray<Color32> colors;
        public float particleOpacity;
        public float particleSpeed;
        public float deltaTime;
        public float areaSize;
        public Bounds bounds;
        public float time;
        public float frequency;

        public void Execute(int index)
        {
            // Get current particle
            Vector3 particle = particles[index];

            // Get 2D position on field
            Vector2 pos2D = new Vector2(particle.x, particle.z);

            // Get displacement based on the vector field and deltatime
            Vector2 value = VectorFieldDemo.GetVectorFieldValue(pos2D, frequency, time);
            Vector3 displacement = new Vector3(value.x, 0, value.y);
            
            // Move forward
            particle += displacement * particleSpeed * deltaTime;

            // Get the new 2D position and check if its inside the area bounds
            pos2D = new Vector2(particle.x, particle.z);
            if (bounds.Contains(pos2D))
                particles[index] = particle;
            else
                VectorFieldDemo.GenerateParticles(particles, colors, areaSize, index, 1);   // kill and respawn

            // Update alpha
            Color32 color = colors[index];
            // The cast truncates: an opacity of 0.5 gives 127, not 128.
            color.a = (byte) (particleOpacity * 255);
            colors[index] = color;
        }
    }
}
