/*
 * Records skid marks as a strip of quads per wheel slot and draws them as translucent black
 * triangles over the track. Callers pass each new pair of edge points to addVertices under a slot
 * index, and it joins them to that slot's previous pair. Vertices go into a ring array that
 * overwrites the oldest marks once full. Update must run between frames so slots that received no
 * points start a fresh strip next time. Draw uploads the whole array and renders it once per
 * covered camera viewport.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarGrandPrix
{
    public class Skid : DrawableGameComponent
    {
        //Things you need for AT LEAST one set of skidmarks (each car has it's own set)
        public bool active;
        int maxSkidPrimitives = 10000;
        VertexPositionColor[] skidVertices;
        VertexBuffer skidVertexBuffer;
        BasicEffect effect;
        int camera;
        /// <summary>
        /// Per-slot flags and previous edge points, two per slot, so slot indices 0 to 31 are
        /// valid.
        /// </summary>
        bool[] skidUsedLastFrame = new bool[32];
        Vector3[] lastSkidPosition = new Vector3[32 * 2];
        int nextIndex;
        int totalPrimitives;
        Game game;

        //static for all sets of skidmarks
        static readonly Color skidColour = Color.Black;

    public Skid(Game game, int maxSkidPrimitives, int camera) : base (game)
    {
        this.game = game;
        this.maxSkidPrimitives = maxSkidPrimitives;
        this.camera = camera;

            // Three vertices per triangle primitive, e.g. 10000 primitives give 30000 vertices,
            // room for 5000 quads before wrapping.
            skidVertices = new VertexPositionColor[maxSkidPrimitives * 3];

        effect = new BasicEffect(game.GraphicsDevice);
        // Vertex colour is ignored, so the black comes from the zero diffuse colour and the 0.25
        // alpha, not from skidColour.
        effect.VertexColorEnabled = false;
        effect.World = Matrix.Identity;
        effect.Alpha = 0.25f;
        effect.TextureEnabled = false;
        effect.DiffuseColor = Vector3.Zero;

        reset();

        // Go create a vertex buffer
        skidVertexBuffer = new VertexBuffer(game.GraphicsDevice, VertexPositionColor.VertexDeclaration, maxSkidPrimitives*3, BufferUsage.WriteOnly);
    }

        public void reset()
        {
            // Reset.
            nextIndex = 0;
            totalPrimitives = 0;
            for (int i = 0; i < lastSkidPosition.Length; i++)
            {
                // A Y of 9999 marks a slot with no previous pair; addVertices treats anything at
                // or above 9000 as absent.
                lastSkidPosition[i] = new Vector3(0, 9999, 0);
            }
            for (int i = 0; i < skidUsedLastFrame.Length; i++)
            {
                skidUsedLastFrame[i] = false;
            }
        }

        /// <summary>
        /// The first call for a slot only stores the pair; later calls also emit a quad bridging
        /// the stored pair to the new one.
        /// </summary>
        public void addVertices(Vector3 vertex1, Vector3 vertex2, int lastSkidIndex)
        {
            if (lastSkidPosition[lastSkidIndex * 2].Y < 9000)
            {
                Vector3 p1 = lastSkidPosition[lastSkidIndex * 2];
                Vector3 p2 = lastSkidPosition[lastSkidIndex * 2 + 1];

                // The quad is two triangles: (new1, new2, old1) and (new2, old2, old1).
                skidVertices[nextIndex++] = new VertexPositionColor(vertex1, skidColour);
                skidVertices[nextIndex++] = new VertexPositionColor(vertex2, skidColour);
                skidVertices[nextIndex++] = new VertexPositionColor(p1, skidColour);
                skidVertices[nextIndex++] = new VertexPositionColor(vertex2, skidColour);
                skidVertices[nextIndex++] = new VertexPositionColor(p2, skidColour);
                skidVertices[nextIndex++] = new VertexPositionColor(p1, skidColour);

                // Two triangles per quad, capped at capacity so that after wrapping the full array
                // keeps being drawn.
                totalPrimitives = MathHelper.Clamp(totalPrimitives + 2, 0, maxSkidPrimitives);
                // Back to the array start, overwriting the oldest marks.
                if (nextIndex == maxSkidPrimitives * 3)
                {
                    nextIndex = 0;
                }
            }

            lastSkidPosition[lastSkidIndex * 2] = vertex1;
            lastSkidPosition[lastSkidIndex * 2 + 1] = vertex2;
            skidUsedLastFrame[lastSkidIndex] = true;
        }

        /// <summary>
        /// Any slot not fed since the last Update gets the sentinel, so a resumed skid doesn't join
        /// to its stale position.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < skidUsedLastFrame.Length; i++)
            {
                if (!skidUsedLastFrame[i])
                {
                    lastSkidPosition[i * 2] = new Vector3(0, 9999, 0);
                }
                skidUsedLastFrame[i] = false;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Skips drawing when inactive, outside intro or race, or before any quad exists.
            if (!active || (Game1.gameState != GameState.Intro && Game1.gameState != GameState.Race) || totalPrimitives == 0)
            {
                return;
            } else
            {
                effect.Projection = Camera.getProjection();

                skidVertexBuffer.SetData(skidVertices);

                // We're about to render, so we have to set our vertex buffer.
                game.GraphicsDevice.SetVertexBuffer(skidVertexBuffer);

                // Depth is tested but not written, so the marks stay hidden behind geometry but
                // don't occlude each other.
                game.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

                // A camera of -1 draws into every active camera's viewport; otherwise only the
                // given camera's.
                for (int i = (camera == -1 ? 0 : camera); i < (camera == -1 ? Camera.activeCameras : camera+1); i++)
                {
                    game.GraphicsDevice.Viewport = Camera.getViewport(i, false);
                    effect.View = Game1.cameras[i].view;

                    for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                    {
                        // Apply the pass.
                        effect.CurrentTechnique.Passes[j].Apply();

                        // Draw all the triangles.
                        game.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, totalPrimitives);
                    }
                }

                // Clean up.
                game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                game.GraphicsDevice.SetVertexBuffer(null);
            }

            base.Draw(gameTime);
        }
    }
}
