/*
 * Simulates randomly placed particles that attract each other pairwise and records their masses
 * into one frame per time step. Each step first deposits every particle into frame i, then
 * Particle.Update accumulates pair accelerations and updates speeds. Only then does UpdatePosition
 * move every particle and clear its acceleration. Particle indices must equal their array
 * positions, since Update handles each pair from the lower index. Aborting stops the loop early
 * and still publishes the partly filled image.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Mice.LinearAlgebra;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeSimulation : Node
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
        private int pCount;


        public NodeSimulation() : base()
        {
            Name = "Simulation";
            AddOutput<Image4DFloat>("Result");

            AllowInMenu = false;
            NodeVersion = "0.1";

            Redraw();
            NumFrames = 50;
        }

        public override void Evaluate()
        {
            Image4DFloat image = Image4DFloat.CreateEmpty("Simulation", SizeX, SizeY, 1, NumFrames);

            image.SetPosition(new Vector3(-SizeX / 2.0, -SizeY / 2.0, 0));

            List<Particle> particles = new List<Particle>();

            // counter always equals i, giving each particle its array position as Index.
            int counter = 0;
            for (int i = 0; i < PCount; i++)
            {
                Vector2 position = new Vector2(-1 + Mathematics.rand() * 2, -1 + Mathematics.rand() * 2);

                while (position.Norm() > 0.5)
                    position = new Vector2(-1 + Mathematics.rand() * 2, -1 + Mathematics.rand() * 2);

                Vector2 tmp = new Vector2(-1 + Mathematics.rand() * 2, -1 + Mathematics.rand() * 2);

                while (tmp.Norm() > 0.5)
                {
                    tmp = new Vector2(-1 + Mathematics.rand() * 2, -1 + Mathematics.rand() * 2);
                }

                // The direction norm is at most 0.5 and the factor is 1, so every start speed is
                // at most 0.5 per frame.
                Vector2 speed = tmp * 1;

                double mass = Mathematics.randn(10000, 100);
                if (mass < 100)
                { mass = 100; }

                particles.Add(new Particle(position, speed, mass, counter));
                counter++;
            }

            Particle[] ps = particles.ToArray();

            SetMaxProgressSteps(image.SizeT);

            // Frame i is written before anything moves, so frame 0 shows the start positions.
            for (int i = 0; i < image.SizeT; i++)
            {
                foreach (Particle p in ps)
                {

                    int x = (int)System.Math.Floor(p.Position[0] - image.Position[0]);
                    int y = (int)System.Math.Floor(p.Position[1] - image.Position[1]);

                    if (x >= 0 && x < SizeX && y >= 0 && y < SizeY)
                        image[x, y, 0, i] += (float)p.Mass;
                }

                // Must run in index order over the whole array before any position changes.
                // Particle j's acceleration collects contributions from all lower-indexed
                // particles during their Update calls, and is complete only when its own Update
                // runs. An abort breaks out here with some speeds not yet updated.
                foreach (Particle p in ps)
                {
                    p.Update(ps, 0.001);
                    if (Aborting)
                    { break; }
                }

                // Positions move only after all speeds are updated, so every pair force in this
                // step used the same positions; this also clears each Acceleration for the next
                // step.
                foreach (Particle p in ps)
                {
                    p.UpdatePosition();
                }

                ProgressStep();

                if (Aborting)
                { break; }
            }
            Outputs["Result"].SetValue(image);
            SetAllOutputsReady();
        }
    }

    class Particle
    {
        public Vector2 Position;
        public Vector2 Speed;
        public Vector2 Acceleration;
        public double Mass;

        public int Index;

        public Particle(Vector2 position, Vector2 speed, double mass, int index)
        {
            Speed = speed.Clone();
            Position = position.Clone();
            Mass = mass;
            Acceleration = Vector2.Zero;
            Index = index;
        }

        /// <summary>
        /// Each unordered pair is handled once, by its lower index. r is the squared distance, so
        /// dir has length 1/distance, and both particles are pulled towards each other by the same
        /// amount with no mass involved. For this at (0, 0) and another at (2, 0), r is 4 and dir
        /// is (-0.5, 0); this gains (0.5, 0) and the other gains (-0.5, 0).
        /// </summary>
        public void Update(Particle[] particles, double gravity)
        {
            for (int i = Index + 1; i < particles.Length; i++)
            {
                double r = particles[i].Position.EuclidianDistanceSquared(this.Position);

                // Coincident particles are skipped, since an r of zero would divide by zero.
                if (r > 0)
                {
                    Vector2 dir = (this.Position - particles[i].Position) / r;

                    this.Acceleration -= dir;
                    particles[i].Acceleration += dir;
                }
            }

            // Runs after the loop, so this particle's speed uses the contributions from lower
            // indices plus those it just added; gravity scales the step, and Evaluate passes
            // 0.001.
            Speed += Acceleration * gravity;
        }

        public void UpdatePosition()
        {
            // Acceleration is rebuilt from zero each step, so it must be cleared after moving.
            Acceleration = Vector2.Zero;
            Position += Speed;
        }
    }
}
