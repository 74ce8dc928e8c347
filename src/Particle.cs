/*
 * Holds one reusable effect particle (smoke, sparks, explosions, item boxes, mines, question
 * marks, lights, rockets, shields or lightning) as vertex arrays that can be drawn directly. The
 * static constructor runs once and builds shared tables: item-box cube corners with duplicate
 * links, rainbow colours, scale steps and rotation steps. It also unrolls the rocket and shield
 * models into triangle lists, so Program.game must exist before the class is first touched.
 * setParticleDetails resets the particle for a type and fills either the shared vertex array or
 * one six-vertex quad per camera; allCameras and vertexCount say which array holds the result and
 * how much of it. update is then called once per frame: it advances age, moves or fades the
 * vertices and clears active when the effect is over, reading cars, cameras, track tables and the
 * global animation counter from Game1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System;

namespace AvatarGrandPrix
{
    public class Particle
    {
        public enum ParticleType { Smoke = 0, Spark = 1, ThickSmoke = 2, PowerUpOuter = 3, Explosion = 4, Mine = 5, Light = 6, QuestionMark = 7, Rocket = 8, Shield = 9, Lightning = 10 };
        public enum ParticlePriority { High = 0, Low = 1 };

        /// <summary>
        /// Selects the branch taken in both setParticleDetails and update; it is overwritten on
        /// every reset.
        /// </summary>
        public ParticleType particleType;
        public ParticlePriority particlePriority;

        /// <summary>
        /// True when the result is in particleVerticesAllCameras, one set of vertices seen by every
        /// camera. False when it is in particleVerticesOneCamera, one quad per camera slot built
        /// with that camera's rotation.
        /// </summary>
        public bool allCameras;

        public Vector3 position;
        /// <summary>
        /// Per-frame drift. Smoke adds yMove and zMove to its vertices. Mines and question marks
        /// scale their drop by yMove. Lightning uses xMove and zMove as offsets from its car.
        /// </summary>
        public float xMove;
        public float yMove;
        public float zMove;
        /// <summary>
        /// Car index the effect follows, or -1 for a free effect. Mine, question mark and rocket
        /// use -1 to pick their free or carried behaviour.
        /// </summary>
        public int carIndex;
        /// <summary>
        /// Current opacity. Smoke and explosion count it down as their lifetime, and once it
        /// reaches 0 the particle deactivates.
        /// </summary>
        byte alpha = 0;
        /// <summary>
        /// Per-type step counter: item-box pulse phase, mine drop step, light fade step, rocket
        /// track-collision index, shield expand step or lightning age.
        /// </summary>
        public int tag;
        /// <summary>
        /// Shield frame counter that starts once the shield is fully expanded; it drives the fade
        /// and the blow-out.
        /// </summary>
        public int tag2;
        /// <summary>
        /// Mine and question-mark fade counter. Once it is above 0 it rises each frame, and at 32
        /// the particle deactivates.
        /// </summary>
        public int tag5;
        public bool tag3;
        /// <summary>
        /// Read as the rocket's yaw in radians while it flies free.
        /// </summary>
        public float tag4;

        public bool active = false;
        /// <summary>
        /// Incremented at the start of every update, so the update() call made inside
        /// setParticleDetails sees age 1.
        /// </summary>
        public int age = 0;

        /// <summary>
        /// 288 entries that must hold the largest shared shape: 36 item-box vertices, 12 spark
        /// vertices, or the rocket and shield triangle lists copied in with Array.Copy.
        /// </summary>
        public VertexPositionColorTexture[] particleVerticesAllCameras;

        /// <summary>
        /// Four camera slots of six vertices each, two triangles per slot. Only the first
        /// Camera.activeCameras slots are rebuilt by most types.
        /// </summary>
        public VertexPositionColorTexture[][] particleVerticesOneCamera;

        /// <summary>
        /// Number of vertices to draw from whichever array allCameras selects.
        /// </summary>
        public short vertexCount;

        /// <summary>
        /// Corner offsets of a 0.16 by 0.16 square in the XZ plane. They are multiplied by a camera
        /// rotation and a translation, so each corner ends up turned with the camera around the
        /// particle position.
        /// </summary>
        private static readonly Matrix smoke_topLeftVertex = Matrix.CreateTranslation(-0.08f, 0.0f, -0.08f);
        private static readonly Matrix smoke_topRightVertex = Matrix.CreateTranslation(0.08f, 0.0f, -0.08f);
        private static readonly Matrix smoke_bottomLeftVertex = Matrix.CreateTranslation(-0.08f, 0.0f, 0.08f);
        private static readonly Matrix smoke_bottomRightVertex = Matrix.CreateTranslation(0.08f, 0.0f, 0.08f);

        /// <summary>
        /// The spark's front edge: 0.12 wide at z = +0.02 in the car's frame. The rear edge is
        /// built separately from a random offset.
        /// </summary>
        private static readonly Matrix spark_bottomLeftVertex = Matrix.CreateTranslation(-0.06f, 0f, 0.02f);
        private static readonly Matrix spark_bottomRightVertex = Matrix.CreateTranslation(0.06f, 0f, 0.02f);

        private static readonly Matrix explosion_topLeftVertex = Matrix.CreateTranslation(-0.06f, 0.0f, -0.06f);
        private static readonly Matrix explosion_topRightVertex = Matrix.CreateTranslation(0.06f, 0.0f, -0.06f);
        private static readonly Matrix explosion_bottomLeftVertex = Matrix.CreateTranslation(-0.06f, 0.0f, 0.06f);
        private static readonly Matrix explosion_bottomRightVertex = Matrix.CreateTranslation(0.06f, 0.0f, 0.06f);

        private static readonly Matrix mine_topLeftVertex = Matrix.CreateTranslation(-0.08f, 0.0f, -0.08f);
        private static readonly Matrix mine_topRightVertex = Matrix.CreateTranslation(0.08f, 0.0f, -0.08f);
        private static readonly Matrix mine_bottomLeftVertex = Matrix.CreateTranslation(-0.08f, 0.0f, 0.08f);
        private static readonly Matrix mine_bottomRightVertex = Matrix.CreateTranslation(0.08f, 0.0f, 0.08f);

        /// <summary>
        /// The light quad lies in the XY plane, 0.36 on a side, and is not turned toward any
        /// camera.
        /// </summary>
        private static readonly Matrix light_topLeftVertex = Matrix.CreateTranslation(-0.18f, -0.18f, 0);
        private static readonly Matrix light_topRightVertex = Matrix.CreateTranslation(0.18f, -0.18f, 0);
        private static readonly Matrix light_bottomLeftVertex = Matrix.CreateTranslation(-0.18f, 0.18f, 0);
        private static readonly Matrix light_bottomRightVertex = Matrix.CreateTranslation(0.18f, 0.18f, 0);

        /// <summary>
        /// The lightning quad is 0.4 wide and 0.8 deep before camera rotation.
        /// </summary>
        private static readonly Matrix lightning_topLeftVertex = Matrix.CreateTranslation(-0.2f, 0.0f, -0.4f);
        private static readonly Matrix lightning_topRightVertex = Matrix.CreateTranslation(0.2f, 0.0f, -0.4f);
        private static readonly Matrix lightning_bottomLeftVertex = Matrix.CreateTranslation(-0.2f, 0.0f, 0.4f);
        private static readonly Matrix lightning_bottomRightVertex = Matrix.CreateTranslation(0.2f, 0.0f, 0.4f);

        /// <summary>
        /// Texture-coordinate corners, each set 0.001 inside a cell edge. The spark covers 0.5 to
        /// 0.625 in both U and V.
        /// </summary>
        private static readonly Vector2 spark_topLeftUV = new Vector2(0.501f, 0.001f);
        private static readonly Vector2 spark_topRightUV = new Vector2(0.624f, 0.001f);
        private static readonly Vector2 spark_bottomLeftUV = new Vector2(0.501f, 0.124f);
        private static readonly Vector2 spark_bottomRightUV = new Vector2(0.624f, 0.124f);

        private static readonly Vector2 explosion_topLeftUV = new Vector2(0.626f, 0.001f);
        private static readonly Vector2 explosion_topRightUV = new Vector2(0.749f, 0.001f);
        private static readonly Vector2 explosion_bottomLeftUV = new Vector2(0.626f, 0.124f);
        private static readonly Vector2 explosion_bottomRightUV = new Vector2(0.749f, 0.124f);

        private static readonly Vector2 mine_topLeftUV = new Vector2(0.751f, 0.001f);
        private static readonly Vector2 mine_topRightUV = new Vector2(0.999f, 0.001f);
        private static readonly Vector2 mine_bottomLeftUV = new Vector2(0.751f, 0.249f);
        private static readonly Vector2 mine_bottomRightUV = new Vector2(0.999f, 0.249f);

        private static readonly Vector2 light_topLeftUV = new Vector2(0.501f, 0.126f);
        private static readonly Vector2 light_topRightUV = new Vector2(0.624f, 0.126f);
        private static readonly Vector2 light_bottomLeftUV = new Vector2(0.501f, 0.249f);
        private static readonly Vector2 light_bottomRightUV = new Vector2(0.624f, 0.249f);

        private static readonly Vector2 question_topLeftUV = new Vector2(0.751f, 0.251f);
        private static readonly Vector2 question_topRightUV = new Vector2(0.999f, 0.251f);
        private static readonly Vector2 question_bottomLeftUV = new Vector2(0.751f, 0.499f);
        private static readonly Vector2 question_bottomRightUV = new Vector2(0.999f, 0.499f);

        /// <summary>
        /// The lightning cell covers 0.75 to 0.875 in U and 0.5 to 0.75 in V. update adds a random
        /// step of 0.125 in U or 0.25 in V to pick one of four neighbouring cells.
        /// </summary>
        private static readonly Vector2 lightning_topLeftUV = new Vector2(0.751f, 0.501f);
        private static readonly Vector2 lightning_topRightUV = new Vector2(0.874f, 0.501f);
        private static readonly Vector2 lightning_bottomLeftUV = new Vector2(0.751f, 0.749f);
        private static readonly Vector2 lightning_bottomRightUV = new Vector2(0.874f, 0.749f);

        /// <summary>
        /// 36 cube-corner translations, six vertices for each of six faces. The duplicates table
        /// maps each entry to the lowest index with the same position, or -1 for the first
        /// occurrence.
        /// </summary>
        static Matrix[] itemBox_VertexPositions = new Matrix[36];
        static int[] itemBox_VertexPositionDuplicates = new int[36];
        static Vector2[] itemBox_UVs = new Vector2[36];
        /// <summary>
        /// 224 rainbow colours in seven blended segments of 32. The item box and the shield both
        /// cycle through them using the animation counter.
        /// </summary>
        public static Color[] itemBox_Colours = new Color[224];
        /// <summary>
        /// 52 uniform scales from 1.0 upward in steps of 0.04, so index 51 is 3.04. They are used
        /// while the item box pulses.
        /// </summary>
        static Matrix[] itemBox_Scale = new Matrix[52];
        /// <summary>
        /// 240 rotations covering two full turns of yaw and one full turn of pitch. The item box
        /// indexes it by counter % 240, and the shield by (counter / 2) % 240.
        /// </summary>
        static Matrix[] itemBox_Rotation = new Matrix[240];

        /// <summary>
        /// The rocket mesh unrolled to one vertex per index. The two arrays differ only in colour:
        /// faded (alpha 64) for a rocket carried above a car, white for a rocket in flight.
        /// </summary>
        static VertexPositionColorTexture[] rocketVerticesTransparent;
        static VertexPositionColorTexture[] rocketVerticesOpaque;

        /// <summary>
        /// Offsets along the rocket's local Z axis. update combines them so that a flight step
        /// samples the track height 0.1 apart, then leaves the rocket 0.25 further on.
        /// </summary>
        private static readonly Matrix rocketHeightTestForwards = Matrix.CreateTranslation(0, 0, 0.1f);
        private static readonly Matrix rocketHeightTestBackwards = Matrix.CreateTranslation(0, 0, -0.05f);
        private static readonly Matrix rocketMovement = Matrix.CreateTranslation(0f, 0f, 0.25f);
        private static readonly Matrix rocketMovementBackwards = Matrix.CreateTranslation(0f, 0f, -0.25f);

        /// <summary>
        /// Shield mesh unrolled like the rocket. The duplicates array has the same meaning as for
        /// the item box. The expand array holds one centroid per triangle and is used to push
        /// triangles apart.
        /// </summary>
        static VertexPositionColorTexture[] shieldVertices;
        static int[] shieldVerticesDuplicates;
        static Vector3[] shieldTriangleExpand;

        /// <summary>
        /// Per-car rotation used to orient sparks. Indices 0 to 7 start as identity and are read by
        /// carIndex.
        /// </summary>
        public static Matrix[] carRotations = new Matrix[8] { Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity, Matrix.Identity };

        /// <summary>
        /// White at alpha 64, used for rockets, mines and question marks shown above a car.
        /// </summary>
        private static readonly Color itemAboveCarTransparentColour = new Color((byte)255, (byte)255, (byte)255, (byte)64);

        static Particle()
        {
            // Each face uses these six (A, B) pairs. Entries 4 and 5 repeat entries 2 and 1, so
            // every face is two triangles (0,1,2) and (3,4,5) that share an edge.
            float[] faceCornersA = new float[] { -0.1f, -0.1f, 0.1f, 0.1f, 0.1f, -0.1f };
            float[] faceCornersB = new float[] { -0.1f, 0.1f, -0.1f, 0.1f, -0.1f, 0.1f };

            for (int s = 0; s < 6; s++)
            {
                // Face at x = -0.1, with the pairs placed as (y, z). The next five loops place the
                // same pairs on the faces at x = +0.1, y = ±0.1 and z = ±0.1.
                itemBox_VertexPositions[s] = Matrix.CreateTranslation(-0.1f, faceCornersB[s], faceCornersA[s]);
            }
            for (int s = 0; s < 6; s++)
            {
                itemBox_VertexPositions[s + 6] = Matrix.CreateTranslation(0.1f, faceCornersA[s], faceCornersB[s]);
            }
            for (int s = 0; s < 6; s++)
            {
                itemBox_VertexPositions[s + 12] = Matrix.CreateTranslation(faceCornersA[s], -0.1f, faceCornersB[s]);
            }
            for (int s = 0; s < 6; s++)
            {
                itemBox_VertexPositions[s + 18] = Matrix.CreateTranslation(faceCornersB[s], 0.1f, faceCornersA[s]);
            }
            for (int s = 0; s < 6; s++)
            {
                itemBox_VertexPositions[s + 24] = Matrix.CreateTranslation(faceCornersB[s], faceCornersA[s], -0.1f);
            }
            for (int s = 0; s < 6; s++)
            {
                itemBox_VertexPositions[s + 30] = Matrix.CreateTranslation(faceCornersA[s], faceCornersB[s], 0.1f);
            }

            // Every face gets the same texture corners, from 0.001 to 0.499 in U and 0.501 to
            // 0.999 in V. They are listed in the same order as the position pairs, so entries 4
            // and 5 again repeat 2 and 1.
            for (int face = 0; face < 6; face++)
            {
                itemBox_UVs[face * 6] = new Vector2(0.001f, 0.501f);
                itemBox_UVs[face * 6 + 1] = new Vector2(0.001f, 0.999f);
                itemBox_UVs[face * 6 + 2] = new Vector2(0.499f, 0.501f);
                itemBox_UVs[face * 6 + 3] = new Vector2(0.499f, 0.999f);
                itemBox_UVs[face * 6 + 4] = new Vector2(0.499f, 0.501f);
                itemBox_UVs[face * 6 + 5] = new Vector2(0.001f, 0.999f);
            }

            // -1 marks an entry whose position update computes itself. Every other entry copies an
            // earlier one.
            for (int s = 0; s < itemBox_VertexPositions.Length; s++)
            {
                itemBox_VertexPositionDuplicates[s] = -1;
            }
            // Pairwise search with a 0.001 tolerance. The lowest index of each cube corner is
            // reached first and claims every later match, so every link points to an entry that is
            // still -1. Every entry is one of the cube's 8 corners, so 8 entries stay -1 and 28
            // become copies.
            for (int s = 0; s < itemBox_VertexPositions.Length; s++)
            {
                for (int t = s + 1; t < itemBox_VertexPositions.Length; t++)
                {
                    if (itemBox_VertexPositionDuplicates[t] == -1
                        && Math.Abs(itemBox_VertexPositions[s].Translation.X - itemBox_VertexPositions[t].Translation.X) < 0.001
                        && Math.Abs(itemBox_VertexPositions[s].Translation.Y - itemBox_VertexPositions[t].Translation.Y) < 0.001
                        && Math.Abs(itemBox_VertexPositions[s].Translation.Z - itemBox_VertexPositions[t].Translation.Z) < 0.001)
                    {
                        itemBox_VertexPositionDuplicates[t] = s;
                    }
                }
            }

            // Red appears twice so that the last segment, Violet to Red, closes the loop.
            Color[] rainbow = new Color[8] { Color.Red, Color.Orange, Color.Yellow, Color.Green, Color.Blue, Color.Indigo, Color.Violet, Color.Red };
            for (int s = 0; s < itemBox_Colours.Length; s++)
            {
                // s * 7 / 224 is s / 32, which picks a segment, and s % 32 / 32 is how far along
                // it. Example: s = 40 gives segment 1, Orange to Yellow, at 8/32 = 0.25.
                itemBox_Colours[s] = Color.Lerp(rainbow[s * 7 / itemBox_Colours.Length], rainbow[s * 7 / itemBox_Colours.Length + 1], (s % (itemBox_Colours.Length / 7)) / (itemBox_Colours.Length / 7f));
            }

            for (int s = 0; s < itemBox_Scale.Length; s++)
            {
                // Example: s = 25 gives scale 2.0, and the last entry, s = 51, gives 3.04.
                itemBox_Scale[s] = Matrix.CreateScale(s / 25f + 1f);
            }

            for (int s = 0; s < itemBox_Rotation.Length; s++)
            {
                // Entry s turns by 4π·s/240 in yaw and 2π·s/240 in pitch. For example, s = 60 is a
                // full turn of yaw (2π) and half a turn of pitch (π).
                itemBox_Rotation[s] = Matrix.CreateFromYawPitchRoll(s * MathHelper.TwoPi * 2f / itemBox_Rotation.Length, s * MathHelper.TwoPi / itemBox_Rotation.Length, 0f);
            }

            // A separate ContentManager so that the two models can be unloaded at the end without
            // touching the game's main content.
            ContentManager content = new ContentManager(Program.game.Services, Program.game.Content.RootDirectory);

            Model rocketModel = content.Load<Model>("models\\rocket");
            // The index buffer is read as 16-bit values, one per index. The vertex buffer
            // is read as 4-byte floats.
            short[] rocketIndices = new short[rocketModel.Meshes[0].MeshParts[0].IndexBuffer.IndexCount];
            rocketModel.Meshes[0].MeshParts[0].IndexBuffer.GetData<short>(rocketIndices);
            // The float count is the vertex count times the stride in bytes divided by 4 bytes per
            // float.
            float[] rocketVertexData = new float[rocketModel.Meshes[0].MeshParts[0].VertexBuffer.VertexCount * rocketModel.Meshes[0].MeshParts[0].VertexBuffer.VertexDeclaration.VertexStride / 4];
            rocketModel.Meshes[0].MeshParts[0].VertexBuffer.GetData<float>(rocketVertexData);

            // The indexed mesh is expanded into a plain triangle list: output vertex s is the
            // vertex named by index s. Each array therefore has exactly IndexCount entries, and
            // every three consecutive entries form one triangle.
            rocketVerticesTransparent = new VertexPositionColorTexture[rocketIndices.Length];
            rocketVerticesOpaque = new VertexPositionColorTexture[rocketIndices.Length];
            for (int s = 0; s < rocketVerticesTransparent.Length; s++)
            {
                // Each vertex is read as 8 floats. Floats 0 to 2 are the position and 6 to 7 the
                // texture coordinate; floats 3 to 5 are not read.
                int dataIndex = rocketIndices[s] * 8;
                Vector3 vertexPosition = new Vector3(rocketVertexData[dataIndex], rocketVertexData[dataIndex + 1], rocketVertexData[dataIndex + 2]);
                Vector2 vertexUV = new Vector2(rocketVertexData[dataIndex + 6], rocketVertexData[dataIndex + 7]);
                rocketVerticesTransparent[s] = new VertexPositionColorTexture(vertexPosition, itemAboveCarTransparentColour, vertexUV);
                rocketVerticesOpaque[s] = new VertexPositionColorTexture(vertexPosition, Color.White, vertexUV);
            }

            Model shieldModel = content.Load<Model>("models\\shield");
            short[] shieldIndices = new short[shieldModel.Meshes[0].MeshParts[0].IndexBuffer.IndexCount];
            shieldModel.Meshes[0].MeshParts[0].IndexBuffer.GetData<short>(shieldIndices);
            float[] shieldVertexData = new float[shieldModel.Meshes[0].MeshParts[0].VertexBuffer.VertexCount * shieldModel.Meshes[0].MeshParts[0].VertexBuffer.VertexDeclaration.VertexStride / 4];
            shieldModel.Meshes[0].MeshParts[0].VertexBuffer.GetData<float>(shieldVertexData);

            // Same unrolling as the rocket, with white vertices.
            shieldVertices = new VertexPositionColorTexture[shieldIndices.Length];
            for (int s = 0; s < shieldVertices.Length; s++)
            {
                int dataIndex = shieldIndices[s] * 8;
                shieldVertices[s] = new VertexPositionColorTexture(new Vector3(shieldVertexData[dataIndex], shieldVertexData[dataIndex + 1], shieldVertexData[dataIndex + 2]), Color.White, new Vector2(shieldVertexData[dataIndex + 6], shieldVertexData[dataIndex + 7]));
            }

            shieldVerticesDuplicates = new int[shieldVertices.Length];
            for (int s = 0; s < shieldVertices.Length; s++)
            {
                shieldVerticesDuplicates[s] = -1;
            }
            // Same duplicate search as the item box, over the shield's unrolled vertices. It lets
            // update compute each shared position once and keeps triangles joined while the shield
            // is intact.
            for (int s = 0; s < shieldVerticesDuplicates.Length; s++)
            {
                for (int t = s + 1; t < shieldVertices.Length; t++)
                {
                    if (shieldVerticesDuplicates[t] == -1
                        && Math.Abs(shieldVertices[s].Position.X - shieldVertices[t].Position.X) < 0.001
                        && Math.Abs(shieldVertices[s].Position.Y - shieldVertices[t].Position.Y) < 0.001
                        && Math.Abs(shieldVertices[s].Position.Z - shieldVertices[t].Position.Z) < 0.001)
                    {
                        shieldVerticesDuplicates[t] = s;
                    }
                }
            }

            // Vertices 3s, 3s+1 and 3s+2 form triangle s of the unrolled list, so averaging them
            // gives that triangle's centroid.
            shieldTriangleExpand = new Vector3[shieldIndices.Length / 3];
            for (int s = 0; s < shieldIndices.Length / 3; s++)
            {
                shieldTriangleExpand[s] = (shieldVertices[s * 3].Position + shieldVertices[s * 3 + 1].Position + shieldVertices[s * 3 + 2].Position) / 3f;
            }

            // The vertex data now lives in the class's own arrays, so the models themselves can be
            // released.
            content.Unload();
        }

        /// <summary>
        /// Allocates the largest buffers every type needs, so setParticleDetails can reuse them
        /// without allocating.
        /// </summary>
        public Particle()
        {
            particleVerticesOneCamera = new VertexPositionColorTexture[4][];
            for (int s = 0; s < particleVerticesOneCamera.Length; s++)
            {
                particleVerticesOneCamera[s] = new VertexPositionColorTexture[6];
            }
            particleVerticesAllCameras = new VertexPositionColorTexture[288];
        }

        /// <summary>
        /// Resets this particle for a new effect and marks it active with age 0. Each case fills
        /// the vertex array its type uses and sets priority, allCameras and vertexCount. Types
        /// whose vertices follow a car or an animation call update() straight away so the first
        /// frame is already placed. carIndex must be a valid index into carRotations or Game1.cars
        /// where the type reads it, and a valid camera slot during a qualifying lap.
        /// </summary>
        public void setParticleDetails(ParticleType particleType, Vector3 position, Vector3 movement, int carIndex)
        {
            this.particleType = particleType;
            active = true;
            age = 0;

            switch (particleType)
            {
                case ParticleType.Smoke:
                case ParticleType.ThickSmoke:
                    {
                        Matrix tempMatrix;

                        // Picks one of 16 cells of a 4 by 4 block of texture coordinates, each
                        // 0.125 square. For example, Next(4) = 2 gives an offset of 0.25.
                        float offset1 = Game1.random.Next(4) * 0.125f;
                        float offset2 = Game1.random.Next(4) * 0.125f;
                        // The starting alpha is also the lifetime: update lowers it by 1 on the
                        // first update and then every other frame, so 38 lasts about 76 frames and
                        // 64 about 128.
                        alpha = (byte)(particleType == ParticleType.Smoke ? 38 : 64);

                        for (int s = 0; s < Camera.activeCameras; s++)
                        {
                            // Camera rotation first, then translation, so the square is turned
                            // with this camera before it is placed at the particle position.
                            tempMatrix = Game1.cameras[s].rotation * Matrix.CreateTranslation(position);
                            particleVerticesOneCamera[s][0] = new VertexPositionColorTexture((smoke_topLeftVertex * tempMatrix).Translation, Color.White, new Vector2(offset1, offset2));
                            particleVerticesOneCamera[s][1] = new VertexPositionColorTexture((smoke_bottomLeftVertex * tempMatrix).Translation, Color.White, new Vector2(offset1, offset2 + 0.125f));
                            particleVerticesOneCamera[s][2] = new VertexPositionColorTexture((smoke_topRightVertex * tempMatrix).Translation, Color.White, new Vector2(offset1 + 0.125f, offset2));
                            particleVerticesOneCamera[s][3] = new VertexPositionColorTexture((smoke_bottomRightVertex * tempMatrix).Translation, Color.White, new Vector2(offset1 + 0.125f, offset2 + 0.125f));
                            // Copying corners 2 and 1 completes the second triangle (3, 2, 1)
                            // without computing new positions.
                            particleVerticesOneCamera[s][4] = particleVerticesOneCamera[s][2];
                            particleVerticesOneCamera[s][5] = particleVerticesOneCamera[s][1];

                            for (int i = 0; i < 6; i++)
                            {
                                particleVerticesOneCamera[s][i].Color.A = alpha;
                            }
                        }

                        // The smoke rises 0.004 on each step that lowers its alpha, and drifts
                        // along Z by the Z part of the given movement.
                        yMove = 0.004f;
                        zMove = movement.Z;

                        particlePriority = ParticlePriority.Low;
                        allCameras = false;
                        vertexCount = 6;

                        break;
                    }
                case ParticleType.Spark:
                    Matrix spark_tailWorld;
                    Matrix spark_contactWorld;
                    Color sparkColour;
                    float offsetX;
                    Matrix spark_tailLeftOffset;
                    Matrix spark_tailRightOffset;

                    // Only the direction of movement matters: the tail is placed 0.2 to 0.3 units
                    // behind the contact point along it.
                    movement.Normalize();

                    // Both ends use the car's rotation, so the spark's offsets are turned with
                    // that car.
                    spark_tailWorld = carRotations[carIndex] * Matrix.CreateTranslation((position - movement * ((float)(Game1.random.NextDouble() * 0.1) + 0.2f)));
                    spark_contactWorld = carRotations[carIndex] * Matrix.CreateTranslation(position);

                    // Red 255, green 128 to 255, blue 0, alpha 96, so every spark falls between
                    // red-orange and yellow.
                    sparkColour = new Color((byte)255, (byte)(Game1.random.Next(128) + 128), (byte)0, (byte)96);
                    // Shifts the whole tail sideways by up to ±0.05. The tail is 0.2 wide against
                    // the 0.12-wide contact edge, so the spark narrows toward the contact point.
                    offsetX = (float)(Game1.random.NextDouble() * 0.1 - 0.05);
                    spark_tailLeftOffset = Matrix.CreateTranslation(offsetX - 0.1f, 0.0f, 0.0f);
                    spark_tailRightOffset = Matrix.CreateTranslation(offsetX + 0.1f, 0.0f, 0.0f);

                    // Entries are filled in the order 0, 2, 1, 3 so that the triangles (0,1,2) and
                    // (3,2,1) join tail-left, tail-right, contact-left and contact-right.
                    particleVerticesAllCameras[0] = new VertexPositionColorTexture((spark_tailLeftOffset * spark_tailWorld).Translation, sparkColour, spark_topLeftUV);
                    particleVerticesAllCameras[2] = new VertexPositionColorTexture((spark_bottomLeftVertex * spark_contactWorld).Translation, sparkColour, spark_bottomLeftUV);
                    particleVerticesAllCameras[1] = new VertexPositionColorTexture((spark_tailRightOffset * spark_tailWorld).Translation, sparkColour, spark_topRightUV);
                    particleVerticesAllCameras[3] = new VertexPositionColorTexture((spark_bottomRightVertex * spark_contactWorld).Translation, sparkColour, spark_bottomRightUV);
                    particleVerticesAllCameras[5] = particleVerticesAllCameras[1];
                    particleVerticesAllCameras[4] = particleVerticesAllCameras[2];

                    // During a qualifying lap the spark is copied into its own car's camera slot
                    // only. The block after the switch then hides the other slots.
                    if (Race.qualifyingLap)
                    {
                        for (int s = 0; s < 6; s++)
                        {
                            particleVerticesOneCamera[carIndex][s] = particleVerticesAllCameras[s];
                        }
                        allCameras = false;
                        vertexCount = 6;
                    }
                    else
                    {
                        // A second quad 0.02 lower and 0.02 further back. Its corners are listed
                        // in the opposite order from the first quad, so its triangles have the
                        // opposite winding.
                        spark_tailLeftOffset = Matrix.CreateTranslation(offsetX - 0.1f, -0.02f, -0.02f);
                        spark_tailRightOffset = Matrix.CreateTranslation(offsetX + 0.1f, -0.02f, -0.02f);
                        particleVerticesAllCameras[6] = new VertexPositionColorTexture((spark_tailLeftOffset * spark_tailWorld).Translation, sparkColour, spark_topLeftUV);
                        particleVerticesAllCameras[7] = new VertexPositionColorTexture((spark_bottomLeftVertex * spark_contactWorld).Translation, sparkColour, spark_bottomLeftUV);
                        particleVerticesAllCameras[8] = new VertexPositionColorTexture((spark_tailRightOffset * spark_tailWorld).Translation, sparkColour, spark_topRightUV);
                        particleVerticesAllCameras[9] = new VertexPositionColorTexture((spark_bottomRightVertex * spark_contactWorld).Translation, sparkColour, spark_bottomRightUV);
                        particleVerticesAllCameras[11] = particleVerticesAllCameras[7];
                        particleVerticesAllCameras[10] = particleVerticesAllCameras[8];

                        allCameras = true;
                        vertexCount = 12;
                    }

                    particlePriority = ParticlePriority.Low;
                    break;
                case ParticleType.PowerUpOuter:
                    // Only texture coordinates are set here. Positions and colours are filled by
                    // the update() call below.
                    for (int s = 0; s < itemBox_VertexPositions.Length; s++)
                    {
                        particleVerticesAllCameras[s].TextureCoordinate = itemBox_UVs[s];
                    }

                    // tag 0 means the box spins at its normal size and full alpha. Once tag is
                    // made nonzero, update runs the pulse cycle.
                    tag = 0;
                    this.position = position;

                    particlePriority = ParticlePriority.High;
                    allCameras = true;
                    vertexCount = (short)itemBox_VertexPositions.Length;

                    // update raises age to 1, which forces the first colour assignment.
                    update();

                    break;
                case ParticleType.Explosion:
                    Matrix explosion_scale;
                    Color explosionColour;

                    // Fifty updates of lifetime: update lowers the alpha by 1 each frame and
                    // deactivates the particle at 0. The alpha of 64 in the colour below is
                    // replaced by 49 on the first update.
                    alpha = 50;

                    // Random size between 0.75 and 1.25 times the base quad.
                    explosion_scale = Matrix.CreateScale((float)(Game1.random.NextDouble() * 0.5 + 0.75));
                    explosionColour = new Color((byte)255, (byte)Game1.random.Next(256), (byte)0, (byte)64);

                    // The scale is applied before the camera rotation and the translation, so the
                    // random size is set in the quad's own plane.
                    for (int s = 0; s < Camera.activeCameras; s++)
                    {
                        Matrix matrix = Game1.cameras[s].rotation * Matrix.CreateTranslation(position);
                        particleVerticesOneCamera[s][0] = new VertexPositionColorTexture((explosion_topLeftVertex * explosion_scale * matrix).Translation, explosionColour, explosion_topLeftUV);
                        particleVerticesOneCamera[s][1] = new VertexPositionColorTexture((explosion_bottomLeftVertex * explosion_scale * matrix).Translation, explosionColour, explosion_bottomLeftUV);
                        particleVerticesOneCamera[s][2] = new VertexPositionColorTexture((explosion_topRightVertex * explosion_scale * matrix).Translation, explosionColour, explosion_topRightUV);
                        particleVerticesOneCamera[s][3] = new VertexPositionColorTexture((explosion_bottomRightVertex * explosion_scale * matrix).Translation, explosionColour, explosion_bottomRightUV);
                        particleVerticesOneCamera[s][4] = particleVerticesOneCamera[s][2];
                        particleVerticesOneCamera[s][5] = particleVerticesOneCamera[s][1];
                    }

                    yMove = 0.002f;

                    particlePriority = ParticlePriority.Low;
                    allCameras = false;

                    vertexCount = 6;

                    break;
                case ParticleType.Mine:
                case ParticleType.QuestionMark:
                    // A free effect (carIndex -1) is opaque white. One carried above a car uses
                    // the faded alpha-64 colour.
                    Color specialBoxColour = carIndex == -1 ? Color.White : itemAboveCarTransparentColour;

                    // Positions are left at zero here; the update() call below places the quad for
                    // every active camera.
                    for (int s = 0; s < Camera.activeCameras; s++)
                    {
                        particleVerticesOneCamera[s][0] = new VertexPositionColorTexture(Vector3.Zero, specialBoxColour, particleType == ParticleType.Mine ? mine_topLeftUV : question_topLeftUV);
                        particleVerticesOneCamera[s][1] = new VertexPositionColorTexture(Vector3.Zero, specialBoxColour, particleType == ParticleType.Mine ? mine_bottomLeftUV : question_bottomLeftUV);
                        particleVerticesOneCamera[s][2] = new VertexPositionColorTexture(Vector3.Zero, specialBoxColour, particleType == ParticleType.Mine ? mine_topRightUV : question_topRightUV);
                        particleVerticesOneCamera[s][3] = new VertexPositionColorTexture(Vector3.Zero, specialBoxColour, particleType == ParticleType.Mine ? mine_bottomRightUV : question_bottomRightUV);
                        particleVerticesOneCamera[s][4] = particleVerticesOneCamera[s][2];
                        particleVerticesOneCamera[s][5] = particleVerticesOneCamera[s][1];
                    }

                    // tag counts the drop steps and tag5 the fade, and both start at 0. Rise and
                    // fade only begin once other code sets tag5 above 0.
                    tag = 0;
                    tag5 = 0;
                    this.position = position;
                    this.carIndex = carIndex;

                    particlePriority = ParticlePriority.High;
                    allCameras = false;

                    vertexCount = 6;

                    update();

                    break;
                case ParticleType.Light:
                    Matrix light_world;

                    tag = 0;

                    // With carIndex -1 the rotation is applied after the translation. That turns
                    // the whole quad, position included, half a turn about the world Y axis
                    // through the origin: (x, y, z) becomes (-x, y, -z).
                    light_world = Matrix.CreateTranslation(position);
                    if (carIndex == -1)
                    {
                        light_world *= Matrix.CreateRotationY(MathHelper.Pi);
                    }

                    particleVerticesAllCameras[0] = new VertexPositionColorTexture((light_topLeftVertex * light_world).Translation, Color.White, light_topLeftUV);
                    particleVerticesAllCameras[2] = new VertexPositionColorTexture((light_bottomLeftVertex * light_world).Translation, Color.White, light_bottomLeftUV);
                    particleVerticesAllCameras[1] = new VertexPositionColorTexture((light_topRightVertex * light_world).Translation, Color.White, light_topRightUV);
                    particleVerticesAllCameras[3] = new VertexPositionColorTexture((light_bottomRightVertex * light_world).Translation, Color.White, light_bottomRightUV);
                    particleVerticesAllCameras[5] = particleVerticesAllCameras[1];
                    particleVerticesAllCameras[4] = particleVerticesAllCameras[2];

                    // The light starts invisible. update sets its alpha from tag, and tag 0 keeps
                    // it at 0.
                    for (int s = 0; s < 6; s++)
                    {
                        particleVerticesAllCameras[s].Color.A = 0;
                    }

                    particlePriority = ParticlePriority.High;
                    allCameras = true;

                    vertexCount = 6;

                    break;
                case ParticleType.Rocket:
                    // Free rockets use opaque vertices and rockets carried above a car use the
                    // faded ones. Either way the array is only a source of colours and texture
                    // coordinates until update writes the positions.
                    if (carIndex == -1)
                    {
                        Array.Copy(rocketVerticesOpaque, particleVerticesAllCameras, rocketVerticesOpaque.Length);
                    }
                    else
                    {
                        Array.Copy(rocketVerticesTransparent, particleVerticesAllCameras, rocketVerticesTransparent.Length);
                    }
                    this.position = position;
                    this.carIndex = carIndex;

                    particlePriority = ParticlePriority.High;
                    allCameras = true;

                    // Both rocket arrays have the same length, so either one gives the count.
                    vertexCount = (short)rocketVerticesTransparent.Length;

                    break;
                case ParticleType.Shield:
                    // Copies the white shield triangles, then update() places them around the car
                    // at the starting scale of 1.
                    Array.Copy(shieldVertices, particleVerticesAllCameras, shieldVertices.Length);
                    this.carIndex = carIndex;

                    particlePriority = ParticlePriority.High;
                    tag = 0;
                    tag2 = 0;
                    allCameras = true;

                    vertexCount = (short)shieldVertices.Length;

                    update();
                    break;
                case ParticleType.Lightning:
                    // Resets the colour of all six vertices in each active slot. Positions and
                    // texture coordinates come from the update() call below.
                    for (int i = 0; i < Camera.activeCameras; i++)
                    {
                        for (int n = 0; n < 6; n++)
                        {
                            particleVerticesOneCamera[i][n].Color = Color.White;
                        }
                    }
                    this.carIndex = carIndex;

                    tag = 0;
                    // The X and Z parts of movement become a fixed offset from the car, re-applied
                    // on every update.
                    xMove = movement.X;
                    zMove = movement.Z;

                    particlePriority = ParticlePriority.High;
                    allCameras = false;

                    vertexCount = 6;

                    update();
                    break;
            }
            // During a qualifying lap every per-camera slot except carIndex's is moved to Y =
            // 10000. This covers all four slots, not just the active cameras, and runs after any
            // update() call above, so it wins for this first frame.
            if (Race.qualifyingLap && !allCameras)
            {
                for (int i = 0; i < particleVerticesOneCamera.Length; i++)
                {
                    if (carIndex != i)
                    {
                        for (int j = 0; j < particleVerticesOneCamera[i].Length; j++)
                        {
                            particleVerticesOneCamera[i][j].Position.Y = 10000;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Advances one frame of the current type's animation. It sets active to false when the
        /// effect ends and then stops changing the vertices. Types that follow a car or a camera
        /// recompute positions from scratch each call; smoke and explosion instead add to the
        /// positions they already have.
        /// </summary>
        public void update()
        {
            age++;
            switch (particleType)
            {
                case ParticleType.Smoke:
                case ParticleType.ThickSmoke:
                    int x;
                    int y;

                    // Works on the first update and then on every even value of the global
                    // counter, halving the smoke's speed of rise and fade.
                    if (age == 1 || (Game1.globalAnimationLoopCounter % 2 == 0))
                    {
                        // The zero check comes right after the decrement. Since smoke starts at 38
                        // or 64 and loses exactly 1 per step, it reaches 0 exactly and
                        // deactivates.
                        alpha--;
                        if (alpha == 0)
                        {
                            active = false;
                            break;
                        }

                        for (x = 0; x < Camera.activeCameras; x++)
                        {
                            for (y = 0; y < vertexCount; y++)
                            {
                                particleVerticesOneCamera[x][y].Position.Y += yMove;
                                // Smoke created with no Z movement skips the Z write entirely.
                                if (zMove != 0)
                                {
                                    particleVerticesOneCamera[x][y].Position.Z += zMove;
                                }

                                particleVerticesOneCamera[x][y].Color.A = alpha;
                            }
                        }
                    }

                    break;
                case ParticleType.Spark:
                    // setParticleDetails sets age to 0, so a spark deactivates on its second
                    // update.
                    if (age == 2)
                    {
                        active = false;
                    }

                    break;
                case ParticleType.PowerUpOuter:
                    Matrix powerUp_totalMovement;

                    // alpha is 255 - 5·|tag|, floored at 0. For example, tag 20 gives 155, and any
                    // |tag| of 51 or more gives 0.
                    alpha = (byte)Math.Max(255 - Math.Abs(tag) * 5, 0);

                    // The scale table is skipped at tag 0. Otherwise |tag| picks the scale,
                    // clamped to the last entry, so tag 20 gives 1.8 and any |tag| of 51 or more
                    // gives 3.04.
                    if (tag == 0)
                    {
                        powerUp_totalMovement = itemBox_Rotation[Game1.globalAnimationLoopCounter % itemBox_Rotation.Length] * Matrix.CreateTranslation(position);
                    }
                    else
                    {
                        powerUp_totalMovement = itemBox_Scale[Math.Min(Math.Abs(tag), itemBox_Scale.Length - 1)] * itemBox_Rotation[Game1.globalAnimationLoopCounter % itemBox_Rotation.Length] * Matrix.CreateTranslation(position);
                    }

                    for (int s = 0; s < itemBox_VertexPositions.Length; s++)
                    {
                        // Entries are processed in ascending order, and each link points to a
                        // lower index, so the copied position was already computed earlier in this
                        // same loop.
                        if (itemBox_VertexPositionDuplicates[s] != -1)
                        {
                            particleVerticesAllCameras[s].Position = particleVerticesAllCameras[itemBox_VertexPositionDuplicates[s]].Position;
                        }
                        else
                        {
                            particleVerticesAllCameras[s].Position = (itemBox_VertexPositions[s] * powerUp_totalMovement).Translation;
                        }
                        // The colours are set on the first frame and then refreshed once every 10
                        // frames, when counter % 10 is 8. Each vertex is offset by 6 entries along
                        // the rainbow.
                        if (age == 1 || Game1.globalAnimationLoopCounter % 10 == 8)
                        {
                            particleVerticesAllCameras[s].Color = itemBox_Colours[(Game1.globalAnimationLoopCounter + s * 6) % itemBox_Colours.Length];
                        }
                        // Alpha is written only while the box is fading. At tag 0 it is skipped
                        // and the vertices keep whatever alpha they already hold.
                        if (alpha < 255)
                        {
                            particleVerticesAllCameras[s].Color.A = alpha;
                        }
                    }
                    // Once tag is made nonzero it climbs to 150, jumps to -150 and climbs back to
                    // 0, where it stops. That is 150 frames growing and fading out, then 150
                    // frames shrinking and fading back in.
                    if (tag != 0)
                    {
                        tag++;
                    }
                    if (tag == 150)
                    {
                        tag = -150;
                    }

                    break;
                case ParticleType.Explosion:
                    // Fifty updates from the starting value of 50. The check treats 0 as the end,
                    // so a byte never wraps.
                    alpha--;
                    if (alpha <= 0)
                    {
                        alpha = 0;
                        active = false;
                        break;
                    }

                    Vector3 explosion_topLeftMove;
                    Vector3 explosion_bottomLeftMove;
                    Vector3 explosion_topRightMove;
                    Vector3 explosion_bottomRightMove;
                    int explosion_i;

                    // Each corner moves outward by 0.3 times its unscaled offset as turned by the
                    // current camera. Per frame that is (0.018, 0, 0.018) before rotation,
                    // whatever the random starting size.
                    for (int s = 0; s < Camera.activeCameras; s++)
                    {
                        explosion_topLeftMove = (explosion_topLeftVertex * Game1.cameras[s].rotation).Translation * 0.3f;
                        explosion_bottomLeftMove = (explosion_bottomLeftVertex * Game1.cameras[s].rotation).Translation * 0.3f;
                        explosion_topRightMove = (explosion_topRightVertex * Game1.cameras[s].rotation).Translation * 0.3f;
                        explosion_bottomRightMove = (explosion_bottomRightVertex * Game1.cameras[s].rotation).Translation * 0.3f;

                        particleVerticesOneCamera[s][0].Position += explosion_topLeftMove;
                        particleVerticesOneCamera[s][1].Position += explosion_bottomLeftMove;
                        particleVerticesOneCamera[s][2].Position += explosion_topRightMove;
                        particleVerticesOneCamera[s][3].Position += explosion_bottomRightMove;

                        // Only positions are copied to entries 4 and 5, so their colour keeps the
                        // alpha written by the loop below.
                        particleVerticesOneCamera[s][4].Position = particleVerticesOneCamera[s][2].Position;
                        particleVerticesOneCamera[s][5].Position = particleVerticesOneCamera[s][1].Position;

                        for (explosion_i = 0; explosion_i < vertexCount; explosion_i++)
                        {
                            particleVerticesOneCamera[s][explosion_i].Color.A = alpha;
                        }
                    }

                    break;
                case ParticleType.Mine:
                case ParticleType.QuestionMark:
                    int special_z;
                    Matrix special_world;

                    // The fade counter only runs once it is positive and deactivates the particle
                    // at 32. At that point a free effect has lost 8 alpha per frame for 31 frames,
                    // taking 255 down to 7.
                    if (tag5 > 0)
                    {
                        tag5++;
                    }
                    if (tag5 == 32)
                    {
                        active = false;
                        break;
                    }

                    if (carIndex == -1)
                    {
                        // The drop lasts 18 steps, each lowering Y by sin(5°·tag)·yMove. The angle
                        // reaches 90° at tag 18, so the steps grow and the total drop is about
                        // 11.95·yMove.
                        if (tag < 18)
                        {
                            tag++;
                            position.Y -= (float)(Math.Sin(MathHelper.ToRadians(tag * 5)) * yMove);
                        }
                        else if (tag5 > 0)
                        {
                            // After the drop, a fading free effect rises 0.01 per frame while its
                            // alpha falls by 8.
                            position.Y += 0.01f;
                            for (int s = 0; s < Camera.activeCameras; s++)
                            {
                                for (int i = 0; i < 6; i++)
                                {
                                    particleVerticesOneCamera[s][i].Color.A -= 8;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A carried effect bobs 0.075 above the car, swinging ±0.01 with a period
                        // of 90 counter steps (4° per step), and sits -0.25 along the car's Z
                        // axis.
                        position = Game1.cars[carIndex].carModel.getRelativePosition(0, (float)(Math.Sin(MathHelper.ToRadians(Game1.globalAnimationLoopCounter * 4)) * 0.01) + 0.075f, -0.25f);
                    }

                    // Mines and question marks both use the mine corner offsets, rebuilt for each
                    // active camera around the current position.
                    for (special_z = 0; special_z < Camera.activeCameras; special_z++)
                    {
                        special_world = Game1.cameras[special_z].rotation * Matrix.CreateTranslation(position);

                        particleVerticesOneCamera[special_z][0].Position = (mine_topLeftVertex * special_world).Translation;
                        particleVerticesOneCamera[special_z][1].Position = (mine_bottomLeftVertex * special_world).Translation;
                        particleVerticesOneCamera[special_z][2].Position = (mine_topRightVertex * special_world).Translation;
                        particleVerticesOneCamera[special_z][3].Position = (mine_bottomRightVertex * special_world).Translation;

                        particleVerticesOneCamera[special_z][4].Position = particleVerticesOneCamera[special_z][2].Position;
                        particleVerticesOneCamera[special_z][5].Position = particleVerticesOneCamera[special_z][1].Position;
                    }

                    break;
                case ParticleType.Light:
                    // tag is held at 0 (invisible) and at 15 (full). This class never moves it off
                    // those values; once it is elsewhere it climbs one step per frame.
                    if (tag != 0 && tag != 15)
                    {
                        tag++;
                    }
                    if (tag == 30)
                    {
                        active = false;
                        break;
                    }

                    // alpha rises as 17 times the distance below the peak: tag 5 gives 170, tag 15
                    // gives 255 and tag 25 gives 85. At tag 30 the light has already been
                    // deactivated above.
                    alpha = (byte)((15 - Math.Abs(tag - 15)) * 17);
                    for (int i = 0; i < vertexCount; i++)
                    {
                        particleVerticesAllCameras[i].Color.A = alpha;
                    }

                    break;
                case ParticleType.Rocket:
                    Matrix rocketRotation;
                    float rocket_height1;
                    float rocket_edgeAllowance;
                    float rocket_height3;

                    // A free rocket steers by the yaw in tag4 and follows the track surface. A
                    // carried one copies the car's yaw and pitch.
                    if (carIndex == -1)
                    {
                        rocketRotation = Matrix.CreateRotationY(tag4);

                        // The combined translation is 0.25 - 0.05, so the rocket first moves 0.2
                        // along its heading. That is where the rear height sample is taken.
                        position += (rocketMovement * rocketHeightTestBackwards * rocketRotation).Translation;

                        // tag carries the last track-collision index, and is passed back in as the
                        // starting point for the search. A result of -1 skips every height and
                        // edge step for this frame.
                        tag = Game1.inactiveParticleCar.getTrackCollisionIndex(position, tag);

                        if (tag != -1)
                        {
                            Game1.inactiveParticleCar.setHeightAndDistanceFromCentreAndTrackAngle(position, tag, true);
                            rocket_height1 = Game1.inactiveParticleCar.height;

                            // The front height is sampled 0.1 further on. Together with the 0.2
                            // above, the rocket is now 0.3 ahead of where the frame started.
                            position += (rocketHeightTestForwards * rocketRotation).Translation;

                            tag = Game1.inactiveParticleCar.getTrackCollisionIndex(position, tag);

                            if (tag != -1)
                            {
                                Game1.inactiveParticleCar.setHeightAndDistanceFromCentreAndTrackAngle(position, tag, false);
                                // The side of the track picks the pair of entries at tag+5/tag+12
                                // or tag+6/tag+13, and the two are blended by
                                // percentageThroughQuad. For example, entries of 0.2 and 0.4 at
                                // 25% through give 0.25.
                                rocket_edgeAllowance = ((Game1.inactiveParticleCar.onRightSideOfTrack ? TrackConstants.trackCollision[Race.track][tag + 5] : TrackConstants.trackCollision[Race.track][tag + 6]) * (1 - Game1.inactiveParticleCar.percentageThroughQuad) + (Game1.inactiveParticleCar.onRightSideOfTrack ? TrackConstants.trackCollision[Race.track][tag + 12] : TrackConstants.trackCollision[Race.track][tag + 13]) * Game1.inactiveParticleCar.percentageThroughQuad);

                                if (Game1.inactiveParticleCar.distanceFromCentre > TrackConstants.trackRadius[Race.track] + rocket_edgeAllowance)
                                {
                                    // Off the track, -0.25 - 0.05 cancels the 0.3 already moved,
                                    // so the rocket ends the frame exactly where it began and tag
                                    // becomes -1.
                                    position += (rocketMovementBackwards * rocketHeightTestBackwards * rocketRotation).Translation;
                                    tag = -1;
                                }
                                else
                                {
                                    rocket_height3 = Game1.inactiveParticleCar.height;

                                    // Stepping back 0.05 makes the frame's net advance 0.2 + 0.1 -
                                    // 0.05 = 0.25, the full rocketMovement.
                                    position += (rocketHeightTestBackwards * rocketRotation).Translation;

                                    // Pitch comes from the height change over the 0.1 sample span.
                                    // For example, h1 = 1.0 and h3 = 1.01 give a slope of 0.1 and
                                    // a pitch of -atan(0.1), about -0.0997 radians.
                                    rocketRotation = Matrix.CreateFromYawPitchRoll(tag4, (float)-Math.Atan((rocket_height3 - rocket_height1) / 0.1), 0);

                                    // The smoke trail is spawned at the stepped-back position,
                                    // before Y is replaced by the average height.
                                    Game1.particleEngine.addParticle(ParticleType.ThickSmoke, position);
                                    // The rocket rides 0.075 above the average of the two height
                                    // samples.
                                    position.Y = ((rocket_height1 + rocket_height3) / 2 + 0.075f);
                                }
                            }
                        }
                    }
                    else
                    {
                        rocketRotation = Matrix.CreateFromYawPitchRoll(Game1.cars[carIndex].carModel.yaw, Game1.cars[carIndex].carModel.pitch, 0);
                        // Same bob as a carried mine, but +0.25 along the car's Z axis.
                        position = Game1.cars[carIndex].carModel.getRelativePosition(0, (float)(Math.Sin(MathHelper.ToRadians(Game1.globalAnimationLoopCounter * 4)) * 0.01) + 0.075f, 0.25f);
                    }

                    // Vertex positions are rebuilt only while the particle is still active.
                    if (active)
                    {
                        for (int s = 0; s < vertexCount; s++)
                        {
                            // Each model vertex is rotated by rocketRotation and then offset by
                            // position. The transparent array is read because both arrays share
                            // the same positions.
                            particleVerticesAllCameras[s].Position = (Matrix.CreateTranslation(rocketVerticesTransparent[s].Position) * rocketRotation).Translation + position;
                        }
                    }

                    break;
                case ParticleType.Shield:
                    float shieldScale;
                    float blowOutAmount;

                    // tag 0 means the shield rides over the car at scale 1. From 1 to 24 it moves
                    // to the car's centre and grows. At 25 it is centred on the car at scale 4.5
                    // and starts counting tag2.
                    if (tag == 0)
                    {
                        position = Game1.cars[carIndex].carModel.getRelativePosition(0, (float)(Math.Sin(MathHelper.ToRadians(Game1.globalAnimationLoopCounter * 4)) * 0.01) + 0.125f, 0.1f);

                        shieldScale = 1;
                    }
                    else if (tag == 25)
                    {
                        position = Game1.cars[carIndex].carModel.world.Translation;
                        shieldScale = 4.5f;
                        tag2++;
                    }
                    else
                    {
                        // tag is advanced before use, so the step from 24 lands on 25 with the
                        // same values the tag 25 branch gives.
                        tag++;

                        // Blends from the riding point to the car's centre. For example, tag 10 is
                        // 60% riding point and 40% car centre.
                        position = Game1.cars[carIndex].carModel.getRelativePosition(0, (float)(Math.Sin(MathHelper.ToRadians(Game1.globalAnimationLoopCounter * 4)) * 0.01) + 0.125f, 0.1f) * ((25 - tag) / 25f) + Game1.cars[carIndex].carModel.world.Translation * (tag / 25f);

                        // Scale rises linearly from 1 to 4.5. For example, tag 10 gives 10/25·3.5
                        // + 1 = 2.4.
                        shieldScale = tag / 25f * 3.5f + 1f;
                    }

                    // tag2 only rises in the expanded state. Before frame 600 the shield holds its
                    // shape; from 600 to 650 it blows apart.
                    if (tag2 < 600)
                    {
                        blowOutAmount = 0;
                    }
                    else
                    {
                        if (tag2 == 650)
                        {
                            active = false;
                            break;
                        }

                        // blowOutAmount runs from 0 at tag2 600 to 0.98 at 649. The particle
                        // deactivates at 650.
                        blowOutAmount = (tag2 - 600) / 50f;
                    }

                    // (650 - tag2)·5, clamped to 0 to 255, stays at 255 up to tag2 599 and then
                    // falls by 5 per frame. For example, tag2 610 gives 200.
                    alpha = (byte)MathHelper.Clamp((650 - tag2) * 5, 0, 255);

                    for (int s = 0; s < vertexCount; s++)
                    {
                        // Duplicates share positions only while the shield is whole. During
                        // blow-out every vertex is computed so each triangle can move apart on its
                        // own.
                        if (shieldVerticesDuplicates[s] != -1 && blowOutAmount == 0)
                        {
                            particleVerticesAllCameras[s].Position = particleVerticesAllCameras[shieldVerticesDuplicates[s]].Position;
                        }
                        else if (blowOutAmount == 0)
                        {
                            // The shield spins through the item-box rotation table at half the
                            // item box's rate, because the counter is halved.
                            particleVerticesAllCameras[s].Position = (Matrix.CreateTranslation(shieldVertices[s].Position * shieldScale) * itemBox_Rotation[(Game1.globalAnimationLoopCounter / 2) % itemBox_Rotation.Length]).Translation + position;
                        }
                        else
                        {
                            // Each vertex moves by its triangle's centroid times blowOutAmount,
                            // before scaling. At amount 1 a triangle would sit twice as far from
                            // the centre as before.
                            particleVerticesAllCameras[s].Position = (Matrix.CreateTranslation((shieldVertices[s].Position + shieldTriangleExpand[s / 3] * blowOutAmount) * shieldScale) * itemBox_Rotation[(Game1.globalAnimationLoopCounter / 2) % itemBox_Rotation.Length]).Translation + position;
                        }
                        // Every 10 consecutive vertices share one rainbow entry, and the rainbow
                        // scrolls one entry per counter step.
                        particleVerticesAllCameras[s].Color = new Color(itemBox_Colours[(Game1.globalAnimationLoopCounter + s / 10) % itemBox_Colours.Length], alpha);
                    }

                    // tag2 passes 601 once, so the sound plays once, and only if this car's volume
                    // is positive.
                    if (tag2 == 601 && Race.volumes[carIndex] > 0)
                    {
                        Audio.playSoundEffect(Game1.shieldOffSound, Race.volumes[carIndex], 0);
                    }

                    break;
                case ParticleType.Lightning:
                    // The first update, made from setParticleDetails, sees tag 1. The particle
                    // deactivates when tag reaches 20, so it gets 19 updates.
                    tag++;

                    if (tag == 20)
                    {
                        active = false;
                        break;
                    }

                    // Picks one of four cells per frame: U moves by 0 or 0.125 and V by 0 or 0.25.
                    Vector2 lightning_uvOffset = new Vector2(Game1.random.Next(2) * 0.125f, Game1.random.Next(2) * 0.25f);

                    // The fixed X and Z offsets stored at setup are re-applied relative to the car
                    // on every frame.
                    position = Game1.cars[carIndex].carModel.getRelativePosition(xMove, 0, zMove);

                    for (int lightning_z = 0; lightning_z < Camera.activeCameras; lightning_z++)
                    {
                        Matrix world = Game1.cameras[lightning_z].rotation * Matrix.CreateTranslation(position);

                        particleVerticesOneCamera[lightning_z][0].Position = (lightning_topLeftVertex * world).Translation;
                        particleVerticesOneCamera[lightning_z][1].Position = (lightning_bottomLeftVertex * world).Translation;
                        particleVerticesOneCamera[lightning_z][2].Position = (lightning_topRightVertex * world).Translation;
                        particleVerticesOneCamera[lightning_z][3].Position = (lightning_bottomRightVertex * world).Translation;
                        // These whole-vertex copies also carry over the old texture coordinates,
                        // which is why entries 4 and 5 have their coordinates copied again after
                        // the new ones are set below.
                        particleVerticesOneCamera[lightning_z][4] = particleVerticesOneCamera[lightning_z][2];
                        particleVerticesOneCamera[lightning_z][5] = particleVerticesOneCamera[lightning_z][1];

                        particleVerticesOneCamera[lightning_z][0].TextureCoordinate = lightning_topLeftUV + lightning_uvOffset;
                        particleVerticesOneCamera[lightning_z][1].TextureCoordinate = lightning_bottomLeftUV + lightning_uvOffset;
                        particleVerticesOneCamera[lightning_z][2].TextureCoordinate = lightning_topRightUV + lightning_uvOffset;
                        particleVerticesOneCamera[lightning_z][3].TextureCoordinate = lightning_bottomRightUV + lightning_uvOffset;
                        particleVerticesOneCamera[lightning_z][4].TextureCoordinate = particleVerticesOneCamera[lightning_z][2].TextureCoordinate;
                        particleVerticesOneCamera[lightning_z][5].TextureCoordinate = particleVerticesOneCamera[lightning_z][1].TextureCoordinate;
                    }
                    break;
            }
        }
    }
}
