using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Threading;

namespace AvatarGrandPrix
{
    /**
     * Manages thread-safe particle updates and creation, and drawing.
     * Particle updates run in a separate thread; the main thread only flags that an update is required.
     */
    public class ParticleEngine : DrawableGameComponent
    {
        Game game;

        const int maxParticles = 500;
        const int maxParticleVertices = 50000;  // == 500 * 6 * 500 / 30.  (max frame rate) *(max number of vertices per particle) * (max particle gen frequency) / (min frame rate)

        public Particle[] particles = new Particle[maxParticles];
        int nextParticleIndex = 0;
        int totalActiveParticles = 0;

        BasicEffect effect;
        VertexBuffer particlesVertexBuffer1, particlesVertexBuffer2;  // use two different buffers
        VertexPositionColorTexture[] particlesVertices = new VertexPositionColorTexture[maxParticleVertices];
        /// <summary>
        /// short counts: the per-frame total must stay at or below maxParticleVertices, which fits
        /// in a short.
        /// </summary>
        short totalVerticesAllCameras = 0;
        short totalVerticesOneCamera = 0;
        bool usingBuffer1 = true;  // which buffer is being used

        static Thread updateParticleThread;
        bool particleUpdateRequired = false;
        public object threadLock;  // prevents bad stuff from happening if this object is manipulated at the same time in different threads

        public ParticleEngine(Game game)
            : base(game)
        {
            this.game = game;

            for (int i = 0; i < maxParticles; i++)
                particles[i] = new Particle();

            effect = new BasicEffect(game.GraphicsDevice);
            effect.World = Matrix.Identity;
            effect.VertexColorEnabled = true;
            effect.TextureEnabled = true;
            effect.Texture = game.Content.Load<Texture2D>(@"models\particles");
            particlesVertexBuffer1 = new VertexBuffer(game.GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, maxParticleVertices, BufferUsage.WriteOnly);
            particlesVertexBuffer2 = new VertexBuffer(game.GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, maxParticleVertices, BufferUsage.WriteOnly);

            updateParticleThread = new Thread(updateParticlesInThread);
            updateParticleThread.IsBackground = true;
            updateParticleThread.Start();
            // threadLock is set after the worker thread starts. The worker first locks when it
            // updates an active particle, and none exists until addParticle runs.
            threadLock = this;
        }

        private void updateParticlesInThread()
        {
            while (true)
            {
                // Returning ends this loop, which never exits otherwise; the checks below keep
                // particles frozen outside racing, while inactive, or while the in-game menu has
                // paused >= 0.
                if (Storage.gameShouldExit)
                    return;
                else if (!Program.game.IsActive || totalActiveParticles == 0 ||
                    (Game1.gameState != GameState.Intro && Game1.gameState != GameState.Race) ||
                    (Game1.gameState == GameState.Race && Game1.paused >= 0) ||
                    !particleUpdateRequired)
                    Thread.Sleep(1);
                else
                {
                    // Cleared as the pass starts, so a request the main thread makes during the
                    // pass brings one more pass; each Update call causes at most one.
                    particleUpdateRequired = false;

                    // Car rotations are cached once per update pass, before any particle update
                    // reads Particle.carRotations.
                    for (int i = 0; i < Car.activeCars; i++)
                        Particle.carRotations[i] = Matrix.CreateFromYawPitchRoll(Game1.cars[i].carModel.yaw, Game1.cars[i].carModel.pitch + MathHelper.PiOver2, -Game1.cars[i].carModel.roll);

                    for (int i = 0; i < maxParticles; i++)
                        if (particles[i].active)
                        {
                            // Do not add code here that calls other threads: everything in this block must finish
                            //   before another thread can call particle.update(), which also locks the object.
                            lock (threadLock)  // prevents adding or deleting from list while it's being updated in the main thread
                            {
                                particles[i].update();  // Doesn't actually change the order in the particle list while updating
                                // A particle that expired in update() hands back its vertices and
                                // its count here. This is the only place, besides killParticle and
                                // resetParticles, where totalActiveParticles goes down.
                                if (!particles[i].active)
                                {
                                    if (particles[i].allCameras)
                                        totalVerticesAllCameras -= particles[i].vertexCount;
                                    else
                                        totalVerticesOneCamera -= particles[i].vertexCount;

                                    totalActiveParticles--;
                                }
                            }
                        }
                }
            }
        }

        public int addParticle(Particle.ParticleType particleType, Vector3 position)
        {
            return addParticle(particleType, position, Vector3.Zero, -1, -1, -1, -1);
        }

        public int addParticle(Particle.ParticleType particleType, Vector3 position, Vector3 movement)
        {
            return addParticle(particleType, position, movement, -1, -1, -1, -1);
        }

        public int addParticle(Particle.ParticleType particleType, Vector3 position, Vector3 movement, int car)
        {
            return addParticle(particleType, position, movement, car, -1, -1, -1);
        }

        public int addParticle(Particle.ParticleType particleType, Vector3 position, int tag, int tag2, float tag4)
        {
            return addParticle(particleType, position, Vector3.Zero, -1, tag, tag2, tag4);
        }

        public int addParticle(Particle.ParticleType particleType, Vector3 position, Vector3 movement, int car, int tag, int tag2, float tag4)
        {
            // Without an active camera no particle is created and -1 is returned, the same value
            // returned when no slot is set.
            if (Camera.activeCameras == 0)
                return -1;

            int newParticleIndex = -1;

                lock (threadLock)  // prevents addParticle() from occurring while the main thread is updating, which would place a null particle to be updated
                {
                    if (particles[nextParticleIndex].active)
                    {
                        // Skip particles whose particlePriority is High, at most one full lap of the
                        // pool. If every slot is active with priority High, the search stops on one
                        // of them and that particle is overwritten.
                        for (int i = 0; particles[nextParticleIndex].particlePriority == Particle.ParticlePriority.High && i < maxParticles; i++)
                            nextParticleIndex = (nextParticleIndex + 1) % maxParticles;

                        // Reusing a live slot: its vertices come off the per-camera totals before
                        // the new details are set, so the totals stay equal to the sum over active
                        // particles.
                        if (particles[nextParticleIndex].active)
                        {
                            if (particles[nextParticleIndex].allCameras)
                                totalVerticesAllCameras -= particles[nextParticleIndex].vertexCount;
                            else
                                totalVerticesOneCamera -= particles[nextParticleIndex].vertexCount;
                            //totalActiveParticles stays constant
                        }
                        else
                            totalActiveParticles++;
                    }
                    else
                        totalActiveParticles++;

                    particles[nextParticleIndex].setParticleDetails(particleType, position, movement, car);
                    // tag, tag2 and tag4 are only set when tag is above -1; otherwise
                    // setParticleDetails decides their values.
                    if (tag > -1)
                    {
                        particles[nextParticleIndex].tag = tag;
                        particles[nextParticleIndex].tag2 = tag2;
                        particles[nextParticleIndex].tag4 = tag4;
                    }

                    // The new particle's vertices are counted only after setParticleDetails, which
                    // sets allCameras and vertexCount.
                    if (particles[nextParticleIndex].allCameras)
                        totalVerticesAllCameras += particles[nextParticleIndex].vertexCount;
                    else
                        totalVerticesOneCamera += particles[nextParticleIndex].vertexCount;
                    newParticleIndex = nextParticleIndex;
                    // Round-robin start point for the next search, wrapping from 499 to 0.
                    nextParticleIndex = (nextParticleIndex + 1) % maxParticles;
                }

            return newParticleIndex;
        }

        public override void Update(GameTime gameTime)
        {
            // Same conditions the worker thread checks, so the flag is only raised when the thread
            // will act on it.
            if (totalActiveParticles == 0 ||
                (Game1.gameState != GameState.Intro && Game1.gameState != GameState.Race) ||
                (Game1.gameState == GameState.Race && Game1.paused >= 0))
                return;
            particleUpdateRequired = true;
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Unlike Update, drawing continues while the in-game menu is paused, so frozen
            // particles stay visible.
            if (totalActiveParticles == 0 ||
                (Game1.gameState != GameState.Intro && Game1.gameState != GameState.Race))
                return;

            short verticesCopied = 0;
            short verticesAllCameras, verticesOneCamera;
            // The worker thread expires particles and changes the totals, so the vertices and the
            // totals they are drawn with are taken together under the lock.
            lock (threadLock)
            {
                verticesAllCameras = totalVerticesAllCameras;
                verticesOneCamera = totalVerticesOneCamera;
                for (int i = 0; i < maxParticles; i++)
                    if (particles[i].active && particles[i].allCameras)
                    {
                        Array.Copy(particles[i].particleVerticesAllCameras, 0,
                            particlesVertices, verticesCopied, particles[i].vertexCount);
                        verticesCopied += particles[i].vertexCount;
                    }
                for (int c = 0; c < Camera.activeCameras; c++)
                    for (int i = 0; i < maxParticles; i++)
                        if (particles[i].active && !particles[i].allCameras)
                        {
                            Array.Copy(particles[i].particleVerticesOneCamera[c], 0,
                                particlesVertices, verticesCopied, particles[i].vertexCount);
                            verticesCopied += particles[i].vertexCount;
                        }
            }

            // Alternates buffers each frame, so SetData writes to the buffer the previous frame
            // drew from only every other frame.
            if (usingBuffer1)
            {
                // Copies all-camera vertices once, plus one-camera vertices once per camera, in
                // the same order the loops above filled particlesVertices. Example: 60 all-camera
                // and 30 one-camera vertices with 2 cameras copy 60 + 30 * 2 = 120.
                particlesVertexBuffer1.SetData(particlesVertices, 0, verticesAllCameras + verticesOneCamera * Camera.activeCameras);
                game.GraphicsDevice.SetVertexBuffer(particlesVertexBuffer1);
            }
            else
            {
                particlesVertexBuffer2.SetData(particlesVertices, 0, verticesAllCameras + verticesOneCamera * Camera.activeCameras);
                game.GraphicsDevice.SetVertexBuffer(particlesVertexBuffer2);
            }
            usingBuffer1 = !usingBuffer1;

            // Depth writes are off so overlapping particles do not hide one another; they are
            // turned back on after all cameras are drawn.
            game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            effect.Projection = Camera.getProjection();
            for (int cameraNum = 0; cameraNum < Camera.activeCameras; cameraNum++)
            {
                game.GraphicsDevice.Viewport = Camera.getViewport(cameraNum, false);
                effect.View = Game1.cameras[cameraNum].view;
                // verticesAllCameras / 3: each triangle takes three vertices from the list.
                for (int pass = 0; pass < effect.CurrentTechnique.Passes.Count; pass++)
                {
                    effect.CurrentTechnique.Passes[pass].Apply();
                    if (verticesAllCameras > 0)
                        game.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, verticesAllCameras / 3);
                    // One-camera vertices for camera c start after the all-camera block and c
                    // earlier camera blocks. Example: 60 all-camera, 30 per camera, camera 1
                    // starts at 60 + 30 * 1 = 90.
                    if (verticesOneCamera > 0)
                        game.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList,
                            verticesAllCameras + verticesOneCamera * cameraNum, verticesOneCamera / 3);
                }
            }
            game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            // Clears the stream source so later drawing does not keep using the particle buffer.
            game.GraphicsDevice.SetVertexBuffer(null);
            base.Draw(gameTime);
        }

        public void resetParticles()
        {
            lock (threadLock)
            {
                // Inactive particles keep their old data; only the counters are reset, to zero.
                for (int i = 0; i < maxParticles; i++)
                    particles[i].active = false;
                totalActiveParticles = 0;
                totalVerticesAllCameras = 0;
                totalVerticesOneCamera = 0;
            }
        }

        public void killParticle(int particleIndex)
        {
            lock (threadLock)
                if (particles[particleIndex].active)
                {
                    if (particles[particleIndex].allCameras)
                        totalVerticesAllCameras -= particles[particleIndex].vertexCount;
                    else
                        totalVerticesOneCamera -= particles[particleIndex].vertexCount;
                    particles[particleIndex].active = false;
                    totalActiveParticles--;
                }
        }
    }
}
