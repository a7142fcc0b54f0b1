/*
 * Produces a 2D time series of a smoothed mass field that steers randomly placed particles. Each
 * step deposits every particle's mass into frame i-1 and fills the interior of frame i with a
 * weighted average of the eight neighbours from frame i-1. It then moves each particle inside the
 * interior along the neighbour-weighted gradient read from frame i. Particles are MovingMass
 * objects whose position and speed Evaluate changes directly. Frame 0 holds only deposits, and the
 * last frame holds only the smoothed field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mice.LinearAlgebra;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeFieldSimulation : Node
    {
        [DisplayName("Frames")]
        [Category("Resolution")]
        [Browsable(true)]
        public ushort NumFrames
        {
            get { return numFrames; }
            set
            {
                numFrames = value;
                Invalidate();
            }
        }
        private ushort numFrames;

        [DisplayName("Size X")]
        [Category("Resolution")]
        [Browsable(true)]
        public ushort SizeX
        {
            get { return sizeX; }
            set
            {
                sizeX = value;
                Invalidate();
            }
        }
        private ushort sizeX;

        [DisplayName("Size Y")]
        [Category("Resolution")]
        [Browsable(true)]
        public ushort SizeY
        {
            get { return sizeY; }
            set
            {
                sizeY = value;
                Invalidate();
            }
        }
        private ushort sizeY;

        [DisplayName("Particle Count")]
        [Category("Resolution")]
        [Browsable(true)]
        public int PCount
        {
            get { return pCount; }
            set
            {
                pCount = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Size and particle count start at zero; with PCount 0 no particles are created and the
        /// frames get no deposits.
        /// </summary>
        private int pCount;


        public NodeFieldSimulation() : base()
        {
            Name = "FieldSimulation";
            AddOutput<Image4DFloat>("Result");

            AllowInMenu = false;
            NodeVersion = "0.1";

            // Set through the property so Invalidate also runs.
            NumFrames = 50;
        }

        public override void Evaluate()
        {
            Image4DFloat image = Image4DFloat.CreateEmpty("FieldSimulation", SizeX, SizeY, 1, NumFrames);

            // Centres the grid on the world origin: with SizeX 64 the image starts at -32, so a
            // particle at x 0.3 falls in voxel floor(0.3 + 32) = 32.
            image.SetPosition(new Vector3(-SizeX / 2.0, -SizeY / 2.0, 0));

            List<MovingMass> particles = new List<MovingMass>();

            for (int i = 0; i < pCount; i++)
            {
                // Candidates are redrawn until their norm is at most 0.5, so every start position
                // lies in the disc of radius 0.5 around the origin.
                Vector2 position = new Vector2(-1 + Mathematics.rand() * 2, -1 + Mathematics.rand() * 2);

                while(position.Norm() > 0.5)
                position = new Vector2(-1 + Mathematics.rand() * 2, -1 + Mathematics.rand() * 2);

                Vector2 tmp = new Vector2(-1 + Mathematics.rand() * 2, -1 + Mathematics.rand() * 2);

                while (tmp.Norm() > 0.5)
                {
                    tmp = new Vector2(-1 + Mathematics.rand() * 2, -1 + Mathematics.rand() * 2);
                }

                // The direction vector also has norm at most 0.5, so after scaling by 10 every
                // start speed is at most 5 per frame.
                Vector2 speed = tmp * 10;

                // Mass comes from Mathematics.randn with these arguments and is clamped to at
                // least 100.
                double mass = Mathematics.randn(10000, 100);
                if(mass < 100)
                { mass = 100; }

                particles.Add(new MovingMass(position, speed, mass, i));
            }

            double c = 0;

            SetMaxProgressSteps(image.SizeT);
            int xm1 = SizeX - 1;
            int ym1 = SizeY - 1;
            // Diagonal neighbours are weighted 1/√2 relative to edge neighbours, in both the
            // smoothing and the gradient.
            double invsqrt2 = 1 / System.Math.Sqrt(2);

            // Starts at 1 because each step builds frame i from frame i-1.
            for (int i = 1; i < image.SizeT; i++)
            {

                foreach (MovingMass p in particles)
                {

                    // Subtracting the image origin and flooring gives the voxel index; particles
                    // outside the grid are skipped rather than clamped.
                    int x = (int)System.Math.Floor(p.Position[0] - image.Position[0]);
                    int y = (int)System.Math.Floor(p.Position[1] - image.Position[1]);

                    // Deposits add, so two particles in one voxel sum their masses.
                    if (x >= 0 && x < SizeX && y >= 0 && y < SizeY)
                        image[x, y, 0, i - 1] += (float)p.Mass;
                    
                }

                for (int n = 0; n < 10; n++)
                {
                    for (int x = 0; x < SizeX; x++)
                    {
                        for (int y = 0; y < SizeY; y++)
                        {
                            // Only interior voxels are written, since each reads all eight
                            // neighbours; border voxels of frame i are never set here.
                            if (x > 0 && x < xm1 && y > 0 && y < ym1)
                            {
                                c = 0;

                                // Four edge neighbours count 1 and four diagonals 1/√2, the centre
                                // voxel not at all, and the sum is divided by 8: with all
                                // neighbours at 8 the result is (32 + 22.63) / 8 ≈ 6.83.
                                c += image[x - 1, y - 1, 0, i - 1] * invsqrt2;
                                c += image[x - 0, y - 1, 0, i - 1] * 1;
                                c += image[x + 1, y - 1, 0, i - 1] * invsqrt2;
                                c += image[x + 1, y - 0, 0, i - 1] * 1;
                                c += image[x + 1, y + 1, 0, i - 1] * invsqrt2;
                                c += image[x - 0, y + 1, 0, i - 1] * 1;
                                c += image[x - 1, y + 1, 0, i - 1] * invsqrt2;
                                c += image[x - 1, y - 0, 0, i - 1] * 1;
                                c /= 8;
                                image[x, y, 0, i] = (float)c;
                            }
                        }
                    }
                }
                    foreach (MovingMass p in particles)
                    {

                        int x = (int)System.Math.Floor(p.Position[0] - image.Position[0]);
                        int y = (int)System.Math.Floor(p.Position[1] - image.Position[1]);

                    // Strict interior again because the gradient reads all eight neighbours; a
                    // particle on or outside the border is not moved, so it keeps its position in
                    // every later step.
                    if (x > 0 && x < xm1 && y > 0 && y < ym1)
                    {
                        Vector2 grad = Vector2.Zero;

                        // Each neighbour pulls along its own direction with its frame-i value,
                        // diagonals scaled by 1/√2; if only the right neighbour holds 10, grad is
                        // (10, 0).
                        grad += new Vector2(-1, -1) * image[x - 1, y - 1, 0, i] * invsqrt2;
                        grad += new Vector2(0, -1) * image[x - 0, y - 1, 0, i];
                        grad += new Vector2(1, -1) * image[x + 1, y - 1, 0, i] * invsqrt2;
                        grad += new Vector2(1, 0) * image[x + 1, y - 0, 0, i];
                        grad += new Vector2(1, 1) * image[x + 1, y + 1, 0, i] * invsqrt2;
                        grad += new Vector2(0, 1) * image[x - 0, y + 1, 0, i];
                        grad += new Vector2(-1, 1) * image[x - 1, y + 1, 0, i] * invsqrt2;
                        grad += new Vector2(-1, 0) * image[x - 1, y - 0, 0, i];
                        // Speed changes first and the new speed moves the particle: grad (10, 0)
                        // adds 0.001 to the x speed before the step.
                        p.Speed += grad * 0.0001;
                        p.Position += p.Speed;
                    }
                }
                ProgressStep();
            }

            Outputs["Result"].SetValue(image);
            SetAllOutputsReady();
        }
    }

    /// <summary>
    /// Mutable particle state; Evaluate reads and writes Position, Speed and Mass directly.
    /// </summary>
    class MovingMass
    {
        public Vector2 Position;
        public Vector2 Speed;
        public Vector2 Acceleration;
        public double Mass;

        public int Index;

        public MovingMass(Vector2 position, Vector2 speed, double mass, int index)
        {
            // The particle keeps clones of the given vectors rather than the caller's objects.
            Speed = speed.Clone();
            Position = position.Clone();
            Mass = mass;
            Acceleration = Vector2.Zero;
            Index = index;
        }

        /// <summary>
        /// Clears Acceleration and advances Position by one step of Speed.
        /// </summary>
        public void UpdatePosition()
        {
            Acceleration = Vector2.Zero;
            Position += Speed;
        }
    }
}
