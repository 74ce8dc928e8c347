/*
 * Wraps a Model as a drawable component that keeps its own placement and renders itself once per
 * active camera. Orientation is held as pitch, yaw and roll angles kept within -π..π, while
 * position and any base rotation live in the world matrix. getWorld combines them, with an
 * optional offset rotation and offset matrix applied first. Every instance is added to a shared
 * static list so that deactivateAllModels can stop all of them drawing at once. A positive
 * referenceAlpha turns the model into a stencil-only mask, for which Draw swaps device states and
 * lifts the model slightly for the length of the draw.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace AvatarGrandPrix
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public class GameModel : DrawableGameComponent
    {
        /// <summary>
        /// Registry of every GameModel constructed; the constructor appends to it and
        /// deactivateAllModels walks it, casting each element back to GameModel.
        /// </summary>
        public static ArrayList allGameModels = new ArrayList();

        Game game;
        /// <summary>
        /// Holds the base placement. position, move and translate change only this matrix, while
        /// getWorld applies the pitch, yaw and roll fields in front of it.
        /// </summary>
        public Matrix world = Matrix.Identity;
        public Model model;
        /// <summary>
        /// Angles in radians, passed to Matrix.CreateFromYawPitchRoll; rotate and turn wrap them
        /// back into -π..π after each change.
        /// </summary>
        public float pitch = 0.0f;
        public float yaw = 0.0f;
        public float roll = 0.0f;
        /// <summary>
        /// Used only when usesOffsets is true. getWorld applies it after the offset rotation and
        /// before the main rotation, so the offset is expressed in the model's rotated frame.
        /// </summary>
        public Matrix offsetPositionMatrix;
        public float offsetPitch = 0.0f;
        public float offsetYaw = 0.0f;
        public float offsetRoll = 0.0f;
        bool defaultLighting;
        bool anisotropicFiltering;
        bool usesOffsets;
        /// <summary>
        /// Alpha threshold for the stencil-only pass; 0 disables that pass and leaves
        /// alphaTestEffect null.
        /// </summary>
        int referenceAlpha;
        AlphaTestEffect alphaTestEffect;

        /// <summary>
        /// When false, Draw skips all rendering for this model but still calls base.Draw.
        /// </summary>
        public bool active = true;

        public GameModel(Game game, Model model, bool defaultLighting = true, bool usesOffsets = false, int referenceAlpha = 0, bool anisotropicFiltering = false)
            : base(game)
        {
            this.game = game;
            this.model = model;
            this.defaultLighting = defaultLighting;
            this.usesOffsets = usesOffsets;
            this.referenceAlpha = referenceAlpha;
            this.anisotropicFiltering = anisotropicFiltering;
            // The alpha-test effect is built only when a threshold is given; pixels pass only when
            // their alpha is strictly greater than referenceAlpha.
            if (referenceAlpha > 0)
            {
                alphaTestEffect = new AlphaTestEffect(game.GraphicsDevice);
                alphaTestEffect.AlphaFunction = CompareFunction.Greater;
                alphaTestEffect.ReferenceAlpha = referenceAlpha;
            }

            allGameModels.Add(this);
        }

        /// <summary>
        /// The stencil test always passes and writes 1 wherever the model covers, without writing
        /// depth, so geometry behind the mask is not rejected by it.
        /// </summary>
        static readonly DepthStencilState stencilOnlyDepthStencilState = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Always,
            StencilPass = StencilOperation.Replace,
            ReferenceStencil = 1,
            DepthBufferWriteEnable = false
        };
        /// <summary>
        /// Static, so every masked model shares these state objects instead of building its own.
        /// </summary>
        static readonly BlendState stencilOnlyBlendState = new BlendState
        {
            ColorSourceBlend = Blend.Zero,
            AlphaSourceBlend = Blend.Zero,
            ColorDestinationBlend = Blend.One,
            AlphaDestinationBlend = Blend.One
        };

        /// <summary>
        /// Draws the model in 3D
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (active)
            {
                // Renders once per active camera, each time into that camera's viewport and with
                // that camera's view matrix, so with several cameras the model appears in each of
                // their views.
                for (int cameraCounter = 0; cameraCounter < Camera.activeCameras; cameraCounter++)
                {
                    game.GraphicsDevice.Viewport = Camera.getViewport(cameraCounter, false);

                    // A positive referenceAlpha draws the model only into the stencil buffer:
                    // blend Zero/One leaves the colour unchanged, alphaTestEffect drops pixels
                    // under the reference, and depth writes are off.
                    if (referenceAlpha > 0)
                    {
                        game.GraphicsDevice.DepthStencilState = stencilOnlyDepthStencilState;
                        game.GraphicsDevice.BlendState = stencilOnlyBlendState;

                        // During the intro or a race (including its pause menu) the model is
                        // lifted 0.05 along its own rotated up axis for the stencil pass, and
                        // lowered again after drawing so the net movement is zero.
                        if (Game1.gameState == GameState.Intro || Game1.gameState == GameState.Race)
                        {
                            move(0, 0.05f, 0);
                        }
                    }

                    // This path draws each mesh part by hand so that the sampler can be
                    // overridden. It sets matrices directly on the part's BasicEffect and does not
                    // apply defaultLighting.
                    if (anisotropicFiltering)
                    {
                        for (int meshCounter = 0; meshCounter < model.Meshes.Count; meshCounter++)
                        {
                            for (int meshPartCounter = 0; meshPartCounter < model.Meshes[meshCounter].MeshParts.Count; meshPartCounter++)
                            {
                                // The cast requires each part's effect to be a BasicEffect; any
                                // other effect type throws InvalidCastException here.
                                BasicEffect effect = (BasicEffect)model.Meshes[meshCounter].MeshParts[meshPartCounter].Effect;
                                effect.World = getWorld();
                                effect.View = Game1.cameras[cameraCounter].view;
                                effect.Projection = Camera.getProjection();

                                // Buffers are bound before the passes run because
                                // DrawIndexedPrimitives reads from whatever is bound on the
                                // device.
                                game.GraphicsDevice.SetVertexBuffer(model.Meshes[meshCounter].MeshParts[meshPartCounter].VertexBuffer);
                                game.GraphicsDevice.Indices = model.Meshes[meshCounter].MeshParts[meshPartCounter].IndexBuffer;

                                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                                {
                                    pass.Apply();

                                    // The sampler is set after pass.Apply, so this anisotropic
                                    // sampler applies to this draw call.
                                    game.GraphicsDevice.SamplerStates[0] = SamplerState.AnisotropicWrap;

                                    game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, model.Meshes[meshCounter].MeshParts[meshPartCounter].VertexOffset, 0, model.Meshes[meshCounter].MeshParts[meshPartCounter].NumVertices, model.Meshes[meshCounter].MeshParts[meshPartCounter].StartIndex, model.Meshes[meshCounter].MeshParts[meshPartCounter].PrimitiveCount);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Matrices are set on every effect of the mesh first, because both
                        // branches below rely on those effects; the alpha-test branch reads each
                        // part's texture from them.
                        for (int meshCounter = 0; meshCounter < model.Meshes.Count; meshCounter++)
                        {
                            foreach (BasicEffect effect in model.Meshes[meshCounter].Effects)
                            {
                                if (defaultLighting)
                                {
                                    // Called on every draw for every camera, so lighting is
                                    // enabled again each frame while defaultLighting is true.
                                    effect.EnableDefaultLighting();
                                }
                                effect.Projection = Camera.getProjection();
                                effect.View = Game1.cameras[cameraCounter].view;
                                effect.World = getWorld();
                            }
                            // There is no device alpha test, so the stencil-only pass draws each
                            // part with alphaTestEffect and the same texture and matrices.
                            if (referenceAlpha > 0)
                            {
                                foreach (ModelMeshPart part in model.Meshes[meshCounter].MeshParts)
                                {
                                    alphaTestEffect.Texture = ((BasicEffect)part.Effect).Texture;
                                    alphaTestEffect.World = getWorld();
                                    alphaTestEffect.View = Game1.cameras[cameraCounter].view;
                                    alphaTestEffect.Projection = Camera.getProjection();
                                    // Only the first pass of the alpha-test technique is applied,
                                    // before this part's buffers are bound.
                                    alphaTestEffect.CurrentTechnique.Passes[0].Apply();
                                    game.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
                                    game.GraphicsDevice.Indices = part.IndexBuffer;
                                    game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, part.StartIndex, part.PrimitiveCount);
                                }
                            }
                            else
                            {
                                // ModelMesh.Draw applies each of its effects and draws all of its
                                // parts with the matrices set just above.
                                model.Meshes[meshCounter].Draw();
                            }
                        }
                    }
                    
                    // After every masked draw the device goes back to default depth-stencil and
                    // non-premultiplied blending, so later draws see these states instead of the
                    // stencil-only ones. The lift is then undone.
                    if (referenceAlpha > 0)
                    {
                        game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                        game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;

                        if (Game1.gameState == GameState.Intro || Game1.gameState == GameState.Race)
                        {
                            move(0, -0.05f, 0);
                        }
                    }
                }
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// With row vectors the leftmost factor applies first. Vertices are rotated by the offset
        /// angles, moved by offsetPositionMatrix, rotated by pitch, yaw and roll, and finally
        /// placed by world.
        /// </summary>
        public Matrix getWorld()
        {

            if (usesOffsets)
            {
                return
                    Matrix.CreateFromYawPitchRoll(offsetYaw, offsetPitch, offsetRoll) *
                    offsetPositionMatrix *
                    Matrix.CreateFromYawPitchRoll(yaw, pitch, roll) *
                    world;
            }
            else
            {
                return
                    Matrix.CreateFromYawPitchRoll(yaw, pitch, roll) *
                    world;
            }
        }

        /// <summary>
        /// Sets absolute coordinates, treating any value of -5000 or less as keep the current one;
        /// for example position(10, -9999, 3) changes X and Z and leaves Y alone.
        /// </summary>
        public void position(float X, float Y, float Z)
        {

            world.Translation = new Vector3(
                (X > -5000 ? X : world.Translation.X),
                (Y > -5000 ? Y : world.Translation.Y),
                (Z > -5000 ? Z : world.Translation.Z));
        }

        /// <summary>
        /// Moves relative to the model's facing. The offset is rotated by pitch, yaw and roll only,
        /// not by any rotation stored in world, and then added to the translation. With yaw π/2,
        /// move(0, 0, 1) shifts the model by +1 along world X.
        /// </summary>
        public void move(float X, float Y, float Z)
        {

            world.Translation += (Matrix.CreateTranslation(X, Y, Z) * Matrix.CreateFromYawPitchRoll(yaw, pitch, roll)).Translation;
        }

        /// <summary>
        /// Post-multiplying by a translation adds (X, Y, Z) to world's translation along the world
        /// axes, whatever the model's rotation.
        /// </summary>
        public void translate(float X, float Y, float Z)
        {

            world = world * Matrix.CreateTranslation(X, Y, Z);
        }

        /// <summary>
        /// Sets absolute angles; a null argument leaves that angle unchanged, so rotate(null, 1.5f,
        /// null) changes yaw only.
        /// </summary>
        public void rotate(float? pitch, float? yaw, float? roll)
        {

            if (pitch != null)
                this.pitch = (float)pitch;
            if (yaw != null)
                this.yaw = (float)yaw;
            if (roll != null)
                this.roll = (float)roll;

            checkRotationsInRange();
        }

        public void turn(float pitch, float yaw, float roll)
        {

            this.pitch += pitch;
            this.yaw += yaw;
            this.roll += roll;

            checkRotationsInRange();
        }

        /// <summary>
        /// Returns the world-space point at the given offset in the model's local frame, using the
        /// same transform as drawing, offsets included.
        /// </summary>
        public Vector3 getRelativePosition(float xDiff, float yDiff, float zDiff)
        {

            return (Matrix.CreateTranslation(xDiff, yDiff, zDiff) * getWorld()).Translation;
        }

        /// <summary>
        /// Wraps each angle by whole turns into -π..π so repeated turn calls cannot grow the values
        /// without bound; for example a yaw of 4.0 becomes 4.0 - 2π ≈ -2.283.
        /// </summary>
        void checkRotationsInRange()
        {

            while (pitch < -Math.PI)
                pitch += MathHelper.TwoPi;
            while (pitch > Math.PI)
                pitch -= MathHelper.TwoPi;
            while (yaw < -Math.PI)
                yaw += MathHelper.TwoPi;
            while (yaw > Math.PI)
                yaw -= MathHelper.TwoPi;
            while (roll < -Math.PI)
                roll += MathHelper.TwoPi;
            while (roll > Math.PI)
                roll -= MathHelper.TwoPi;
        }

        /// <summary>
        /// Marks every registered model inactive so that none of them draws; the models stay in the
        /// list.
        /// </summary>
        public static void deactivateAllModels()
        {

            for (int i = 0; i < allGameModels.Count; i++)
            {
                (allGameModels[i] as GameModel).active = false;
            }
        }
    }
}
