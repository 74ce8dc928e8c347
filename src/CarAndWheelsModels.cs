/*
 * Builds and draws every race car, with its steering wheel, four wheels and ground shadow, as one
 * shared mesh whose positions are recomputed on the CPU each frame. The constructor reads the four
 * models' vertices and indices into float arrays. It lays out one contiguous vertex block per car
 * slot, then one shadow block per slot, and builds one index buffer to match. Draw fills in
 * positions for each active car and a replayed ghost car, uploads them to one of two alternating
 * vertex buffers, then for each camera draws the cars, writes the shadows into the stencil buffer
 * and draws the translucent ghost. The car pass stores per-slot sines, cosines and translations
 * that the shadow pass reads again, so the car pass must run first.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace AvatarGrandPrix
{
    public class CarAndWheelsModels : Microsoft.Xna.Framework.DrawableGameComponent
    {
        Game game;

        /// <summary>
        /// Raw vertex floats read from the car model. Every loop in this class treats a vertex as
        /// eight floats: position at 0-2, normal at 3-5 and texture coordinate at 6-7.
        /// </summary>
        float[] carVertexData;
        /// <summary>
        /// Vertex count of one car block: body, steering wheel and four copies of the wheel. The
        /// block for car slot c starts at c times this value.
        /// </summary>
        int totalCarVertices;
        /// <summary>
        /// Triangle count of one car block, so the indices of slot c start at three times this
        /// value times c.
        /// </summary>
        int totalCarPrimitives;
        /// <summary>
        /// Vertex and triangle counts of one shadow block. The shadow blocks follow all car blocks,
        /// in both the vertex and the index layout.
        /// </summary>
        int totalShadowVertices;
        int totalShadowPrimitives;

        float[] steeringWheelVertexData;
        float[] carShadowVertexData;
        float[] wheelVertexData;

        /// <summary>
        /// CPU copy of every vertex, uploaded each frame. Normals and most texture coordinates are
        /// set once in the constructor, and Draw rewrites only the positions and the shadow texture
        /// coordinates.
        /// </summary>
        VertexPositionNormalTexture[] allCarsVertexData;

        BasicEffect effect;
        BasicEffect ghostCarEffect;
        AlphaTestEffect shadowEffect;
        /// <summary>
        /// Chooses which of the two vertex buffers receives this frame's upload. It is flipped
        /// after every upload.
        /// </summary>
        bool usingBuffer1 = true;
        VertexBuffer carVertexBuffer1;
        VertexBuffer carVertexBuffer2;
        IndexBuffer carIndexBuffer;
        /// <summary>
        /// Holds one entry per vertex. An entry is -1 when that vertex is transformed in full;
        /// otherwise it is the number of an earlier vertex with the same position, minus one (see
        /// the constructor for why).
        /// </summary>
        int[] carDuplicateVertices;
        int[] wheelDuplicateVertices;

        /// <summary>
        /// Scratch copies that are reset from the model data for each car, because the transforms
        /// overwrite them in place.
        /// </summary>
        float[] currentSteeringWheel;
        float[] currentCarShadow;

        /// <summary>
        /// Sines, cosines and translation for each car slot. The car pass writes them and the
        /// shadow pass reads them. They are sized by Game1.cars.Length, so the number of slots
        /// drawn must stay within it.
        /// </summary>
        float[] sinPitch = new float[Game1.cars.Length];
        float[] cosPitch = new float[Game1.cars.Length];
        float[] sinYaw = new float[Game1.cars.Length];
        float[] cosYaw = new float[Game1.cars.Length];
        float[] sinRoll = new float[Game1.cars.Length];
        float[] cosRoll = new float[Game1.cars.Length];
        Vector3[] carTranslation = new Vector3[Game1.cars.Length];

        public CarAndWheelsModels(Game game)
            : base(game)
        {
            this.game = game;

            // Uses a private content manager so that Unload below frees only these four models
            // once their data has been copied out. The textures are loaded through game.Content
            // and stay loaded.
            ContentManager contentManager = new ContentManager(game.Services, game.Content.RootDirectory);
            Model carModel = contentManager.Load<Model>("models\\car");
            Model steeringWheelModel = contentManager.Load<Model>("models\\steeringwheel");
            Model wheelModel = contentManager.Load<Model>("models\\wheel");
            Model carShadowModel = contentManager.Load<Model>("models\\carshadow");

            // Float count is vertex count times stride in bytes, divided by four bytes per float.
            carVertexData = new float[carModel.Meshes[0].MeshParts[0].VertexBuffer.VertexCount * carModel.Meshes[0].MeshParts[0].VertexBuffer.VertexDeclaration.VertexStride / 4];
            carModel.Meshes[0].MeshParts[0].VertexBuffer.GetData<float>(carVertexData);
            steeringWheelVertexData = new float[steeringWheelModel.Meshes[0].MeshParts[0].VertexBuffer.VertexCount * steeringWheelModel.Meshes[0].MeshParts[0].VertexBuffer.VertexDeclaration.VertexStride / 4];
            steeringWheelModel.Meshes[0].MeshParts[0].VertexBuffer.GetData<float>(steeringWheelVertexData);
            carShadowVertexData = new float[carShadowModel.Meshes[0].MeshParts[0].VertexBuffer.VertexCount * carShadowModel.Meshes[0].MeshParts[0].VertexBuffer.VertexDeclaration.VertexStride / 4];
            carShadowModel.Meshes[0].MeshParts[0].VertexBuffer.GetData<float>(carShadowVertexData);
            wheelVertexData = new float[wheelModel.Meshes[0].MeshParts[0].VertexBuffer.VertexCount * wheelModel.Meshes[0].MeshParts[0].VertexBuffer.VertexDeclaration.VertexStride / 4];
            wheelModel.Meshes[0].MeshParts[0].VertexBuffer.GetData<float>(wheelVertexData);

            short[] carIndices = new short[carModel.Meshes[0].MeshParts[0].IndexBuffer.IndexCount];
            carModel.Meshes[0].MeshParts[0].IndexBuffer.GetData<short>(carIndices);
            short[] steeringWheelIndices = new short[steeringWheelModel.Meshes[0].MeshParts[0].IndexBuffer.IndexCount];
            steeringWheelModel.Meshes[0].MeshParts[0].IndexBuffer.GetData<short>(steeringWheelIndices);
            short[] wheelIndices = new short[wheelModel.Meshes[0].MeshParts[0].IndexBuffer.IndexCount];
            wheelModel.Meshes[0].MeshParts[0].IndexBuffer.GetData<short>(wheelIndices);
            short[] carShadowIndices = new short[carShadowModel.Meshes[0].MeshParts[0].IndexBuffer.IndexCount];
            carShadowModel.Meshes[0].MeshParts[0].IndexBuffer.GetData<short>(carShadowIndices);

            // Index layout: for each car slot, body indices, then steering wheel indices, then
            // four wheel copies; after all slots, one shadow block per slot.
            short[] allCarsIndexData = new short[(carIndices.Length + steeringWheelIndices.Length + carShadowIndices.Length) * Game1.cars.Length + wheelIndices.Length * Game1.cars.Length * 4];
            // Dividing float counts by eight gives vertex counts, and dividing index counts by
            // three gives triangle counts.
            totalCarVertices = (carVertexData.Length + steeringWheelVertexData.Length + wheelVertexData.Length * 4) / 8;
            totalCarPrimitives = (carIndices.Length + steeringWheelIndices.Length + wheelIndices.Length * 4) / 3;
            totalShadowVertices = carShadowVertexData.Length / 8;
            totalShadowPrimitives = carShadowIndices.Length / 3;
            int index = 0;
            // Each part's indices are shifted by the start of the slot's block plus the part's
            // offset inside the block. For wheels, j / wheelIndices.Length picks copy 0 to 3, and
            // each copy is one wheel vertex count further on. For example, with 100 wheel indices,
            // j = 250 reads wheelIndices[50] and points into the third copy.
            for (int i = 0; i < Game1.cars.Length; i++)
            {
                //Complete car
                for (int j = 0; j < carIndices.Length; j++)
                    allCarsIndexData[index++] = (short)(carIndices[j] + i * totalCarVertices);

                //Steering wheel
                for (int j = 0; j < steeringWheelIndices.Length; j++)
                    allCarsIndexData[index++] = (short)(steeringWheelIndices[j] + i * totalCarVertices + carVertexData.Length / 8);

                //Wheels
                for (int j = 0; j < wheelIndices.Length * 4; j++)
                    allCarsIndexData[index++] = (short)(wheelIndices[j % wheelIndices.Length] + wheelVertexData.Length / 8 * (j / wheelIndices.Length) + i * totalCarVertices + (carVertexData.Length + steeringWheelVertexData.Length) / 8);
            }

            //Car shadows
            for (int i = 0; i < Game1.cars.Length; i++)
                for (int j = 0; j < carShadowIndices.Length; j++)
                    allCarsIndexData[index++] = (short)(carShadowIndices[j] + totalCarVertices * Game1.cars.Length + carShadowVertexData.Length / 8 * i);

            // Frees the models loaded by the private manager; everything still needed now lives in
            // the arrays above.
            contentManager.Unload();

            index = 0;
            // Every position starts at zero and is filled in by Draw. The loops write car blocks
            // slot by slot, then shadow blocks, in the same order as the indices.
            allCarsVertexData = new VertexPositionNormalTexture[carVertexData.Length + steeringWheelVertexData.Length + carShadowVertexData.Length + wheelVertexData.Length * 4];
            for (int i = 0; i < Game1.cars.Length; i++)
            {
                // Shifts each slot's body texture coordinates into its own region of the car
                // texture: columns an eighth wide, four per row, and rows stepping by the
                // constant. For example, slot 5 gets an X offset of 0.125 and a Y offset of
                // 0.20117188.
                float textureX = (i % 4) / 8.0f;
                float textureY = (i / 4) * 0.20117188f;

                for (int j = 0; j < carVertexData.Length; j += 8)
                    allCarsVertexData[index++] = new VertexPositionNormalTexture(Vector3.Zero, new Vector3(carVertexData[j + 3], carVertexData[j + 4], carVertexData[j + 5]), new Vector2(carVertexData[j + 6] + textureX, carVertexData[j + 7] + textureY));

                // Steering wheel texture coordinates are not shifted, so every slot samples the
                // same region.
                for (int j = 0; j < steeringWheelVertexData.Length; j += 8)
                    allCarsVertexData[index++] = new VertexPositionNormalTexture(Vector3.Zero, new Vector3(steeringWheelVertexData[j + 3], steeringWheelVertexData[j + 4], steeringWheelVertexData[j + 5]), new Vector2(steeringWheelVertexData[j + 6], steeringWheelVertexData[j + 7]));

                // Wheels and shadows get a fixed downward normal instead of the model normals.
                for (int j = 0; j < 4; j++)
                    for (int a = 0; a < wheelVertexData.Length; a += 8)
                        allCarsVertexData[index++] = new VertexPositionNormalTexture(Vector3.Zero, Vector3.Down, new Vector2(wheelVertexData[a + 6], wheelVertexData[a + 7]));
            }
            for (int i = 0; i < Game1.cars.Length; i++)
                for (int j = 0; j < carShadowVertexData.Length; j += 8)
                    allCarsVertexData[index++] = new VertexPositionNormalTexture(Vector3.Zero, Vector3.Down, new Vector2(carShadowVertexData[j + 6], carShadowVertexData[j + 7]));

            effect = new BasicEffect(game.GraphicsDevice);
            effect.TextureEnabled = true;
            effect.Texture = game.Content.Load<Texture2D>("models\\cartexture");
            effect.VertexColorEnabled = false;
            effect.World = Matrix.Identity;
            effect.Alpha = 1.0f;

            ghostCarEffect = new BasicEffect(game.GraphicsDevice);
            ghostCarEffect.TextureEnabled = true;
            ghostCarEffect.Texture = game.Content.Load<Texture2D>("models\\ghostcartexture");
            ghostCarEffect.VertexColorEnabled = false;
            ghostCarEffect.World = Matrix.Identity;

            // Discards shadow pixels whose texture alpha is 40 or less out of 255, so only the
            // solid part of each shadow image reaches the stencil buffer.
            shadowEffect = new AlphaTestEffect(game.GraphicsDevice);
            // Shadow texture coordinates sample the same texture as the car bodies.
            shadowEffect.Texture = effect.Texture;
            shadowEffect.AlphaFunction = CompareFunction.Greater;
            shadowEffect.ReferenceAlpha = 40;

            // The two buffers are the same size, so each frame can write the one that was not used
            // in the frame before.
            carVertexBuffer1 = new VertexBuffer(game.GraphicsDevice, VertexPositionNormalTexture.VertexDeclaration, carVertexData.Length + steeringWheelVertexData.Length + carShadowVertexData.Length + wheelVertexData.Length * 4, BufferUsage.WriteOnly);
            carVertexBuffer2 = new VertexBuffer(game.GraphicsDevice, VertexPositionNormalTexture.VertexDeclaration, carVertexData.Length + steeringWheelVertexData.Length + carShadowVertexData.Length + wheelVertexData.Length * 4, BufferUsage.WriteOnly);

            // Uses 16-bit indices, so every offset built above is cast to short.
            carIndexBuffer = new IndexBuffer(game.GraphicsDevice, IndexElementSize.SixteenBits, allCarsIndexData.Length, BufferUsage.WriteOnly);
            carIndexBuffer.SetData(allCarsIndexData);

            // Finds body vertices that share a position with an earlier vertex, so Draw can copy
            // an already transformed position instead of rotating it again. Each unmarked vertex
            // marks only the first later vertex within 0.0001 on all three axes, and vertices
            // already marked are skipped as sources.
            carDuplicateVertices = new int[carVertexData.Length / 8];
            for (int i = 0; i < carDuplicateVertices.Length; i++)
                carDuplicateVertices[i] = -1;
            for (int i = 0; i < carVertexData.Length; i += 8)
            {
                if (carDuplicateVertices[i / 8] == -1)
                    for (int j = i + 8; j < carVertexData.Length; j += 8)
                    {
                        if (Math.Abs(carVertexData[i] - carVertexData[j]) < 0.0001 && Math.Abs(carVertexData[i + 1] - carVertexData[j + 1]) < 0.0001 && Math.Abs(carVertexData[i + 2] - carVertexData[j + 2]) < 0.0001)
                        {
                            // Stores the source minus one because Draw reads the source after its
                            // own post-increment. For example, if vertex 10 copies vertex 3, the
                            // entry is 2. In Draw, index has already moved to block start + 11, so
                            // it reads block start + 11 - (10 - 2), which is block start + 3. A
                            // copy of vertex 0 stores -1 and is therefore transformed in full.
                            carDuplicateVertices[j / 8] = (i / 8) - 1;
                            break;
                        }
                    }
            }

            // Same duplicate search for the wheel mesh, shared by all four wheels of every car.
            wheelDuplicateVertices = new int[wheelVertexData.Length / 8];
            for (int i = 0; i < wheelDuplicateVertices.Length; i++)
                wheelDuplicateVertices[i] = -1;
            for (int i = 0; i < wheelVertexData.Length; i += 8)
            {
                if (wheelDuplicateVertices[i / 8] == -1)
                    for (int j = i + 8; j < wheelVertexData.Length; j += 8)
                    {
                        if (Math.Abs(wheelVertexData[i] - wheelVertexData[j]) < 0.0001 && Math.Abs(wheelVertexData[i + 1] - wheelVertexData[j + 1]) < 0.0001 && Math.Abs(wheelVertexData[i + 2] - wheelVertexData[j + 2]) < 0.0001)
                        {
                            wheelDuplicateVertices[j / 8] = (i / 8) - 1;
                            break;
                        }
                    }
            }

            // Sized like the source arrays, because the whole vertex, including its texture
            // coordinate, is copied in each time.
            currentSteeringWheel = new float[steeringWheelVertexData.Length];
            currentCarShadow = new float[carShadowVertexData.Length];
        }

        /// <summary>
        /// Writes 1 into the stencil for every shadow pixel that passes the alpha test, whatever
        /// value is already there.
        /// </summary>
        static readonly DepthStencilState shadowDepthStencilState = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Always,
            StencilPass = StencilOperation.Replace,
            ReferenceStencil = 1
        };
        /// <summary>
        /// A Zero source and One destination leave the colour target unchanged, so drawing the
        /// shadow changes only the stencil and depth buffers.
        /// </summary>
        static readonly BlendState shadowBlendState = new BlendState
        {
            ColorSourceBlend = Blend.Zero,
            AlphaSourceBlend = Blend.Zero,
            ColorDestinationBlend = Blend.One,
            AlphaDestinationBlend = Blend.One
        };

        /// <summary>
        /// Runs only in race and intro states. It writes every car block in slot order, then the
        /// shadow blocks, uploads them, and draws per camera.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Cars are only built and drawn in race and intro states.
            if (Game1.gameState != GameState.Race && Game1.gameState != GameState.Intro)
                return;

            // Write position in allCarsVertexData. Each car writes exactly totalCarVertices
            // vertices, so slot c ends up at block c.
            int index = 0;

            // Draws one slot per camera in a qualifying lap and one per active car otherwise. A
            // ghost, if present, takes one extra last slot.
            int carCount = (Race.qualifyingLap ? Camera.activeCameras : Car.activeCars) + (Race.ghostCarExists ? 1 : 0);
            for (int c = 0; c < carCount; c++)
            {
                // Resets the steering wheel scratch copy, because the previous car's transform
                // overwrote it.
                Array.Copy(steeringWheelVertexData, currentSteeringWheel, steeringWheelVertexData.Length);

                int ghostFrame = 0;
                float yaw = 0;
                float pitch = 0;
                float roll = 0;
                float tX = 0;
                float tY = 0;
                float tZ = 0;
                Matrix carMatrix;
                if (c == carCount - 1 && Race.ghostCarExists)
                {
                    // The ghost frame is animationLoopCounter - 325, clamped to the recording. For
                    // example, a counter of 300 gives frame 0, and a counter of 400 gives frame
                    // 75.
                    ghostFrame = (int)(Math.Min(Math.Max(Game1.animationLoopCounter - 325, 0), Game1.mainStorage.gameSaveDataGhostCar[Race.track].ghostCar[Race.CC][Race.orientation].Length - 1));
                    // The ghost is hidden at frame 0 and drawn at 0.3 alpha otherwise. Over its
                    // last 60 frames it fades as remaining frames / 200: 59 frames remaining gives
                    // 0.295, and 1 gives 0.005.
                    if (ghostFrame == 0)
                        ghostCarEffect.Alpha = 0.0f;
                    else if (Game1.mainStorage.gameSaveDataGhostCar[Race.track].ghostCar[Race.CC][Race.orientation].Length - ghostFrame < 60)
                        ghostCarEffect.Alpha = (Game1.mainStorage.gameSaveDataGhostCar[Race.track].ghostCar[Race.CC][Race.orientation].Length - ghostFrame) / 200.0f;
                    else
                        ghostCarEffect.Alpha = 0.3f;

                    // Each recorded frame packs the ghost's pose into one long, lowest bits first:
                    // 7 bits pitch, 8 yaw, 7 roll, 14 X, 12 Y, 14 Z. Pitch and roll map to [-pi/2,
                    // pi/2), yaw to [-pi, pi), X and Z to [-60, 60) and Y to [-20, 20). For
                    // example, a pitch field of 64 gives 64*pi/128 - pi/2 = 0, and an X field of
                    // 8192 gives 8192*120/16384 - 60 = 0.
                    long loadedData = Game1.mainStorage.gameSaveDataGhostCar[Race.track].ghostCar[Race.CC][Race.orientation][ghostFrame];
                    pitch = (float)(loadedData % 128) * MathHelper.Pi / 128.0f - MathHelper.Pi / 2.0f;
                    loadedData /= 128;
                    yaw = (float)(loadedData % 256) * MathHelper.Pi / 128.0f - MathHelper.Pi;
                    loadedData /= 256;
                    roll = (float)(loadedData % 128) * MathHelper.Pi / 128.0f - MathHelper.Pi / 2.0f;
                    loadedData /= 128;
                    tX = (float)(loadedData % (128 * 128)) * 120.0f / (128 * 128) - 60.0f;
                    loadedData /= 128 * 128;
                    tY = (float)(loadedData % (128 * 32)) * 40.0f / (128 * 32) - 20.0f;
                    loadedData /= 128 * 32;
                    tZ = (float)(loadedData % (128 * 128)) * 120.0f / (128 * 128) - 60.0f;

                    // Only this matrix's translation is used, plus where it carries the wheel
                    // offsets below. Vertex rotation is done by hand with the angles.
                    carMatrix = Matrix.CreateFromYawPitchRoll(yaw, pitch, roll) * Matrix.CreateTranslation(tX, tY, tZ);
                }
                else
                    carMatrix = Game1.cars[c].carModel.getWorld();
                // Kept per slot because the shadow pass adds it to the shadow vertices later.
                carTranslation[c] = carMatrix.Translation;

                // Yaw and roll are negated, and pitch is shifted by pi/2, to suit the hand-written
                // rotation below. At pitch 0 the sine is 1 and the cosine is 0, which leaves Y and
                // Z unchanged.
                if (c == carCount - 1 && Race.ghostCarExists)
                {
                    sinYaw[c] = (float)Math.Sin(-yaw);
                    cosYaw[c] = (float)Math.Cos(-yaw);
                    sinPitch[c] = (float)Math.Sin(pitch + MathHelper.Pi / 2.0f);
                    cosPitch[c] = (float)Math.Cos(pitch + MathHelper.Pi / 2.0f);
                    sinRoll[c] = (float)Math.Sin(-roll);
                    cosRoll[c] = (float)Math.Cos(-roll);
                }
                else
                {
                    sinYaw[c] = (float)Math.Sin(-Game1.cars[c].carModel.yaw);
                    cosYaw[c] = (float)Math.Cos(-Game1.cars[c].carModel.yaw);
                    sinPitch[c] = (float)Math.Sin(Game1.cars[c].carModel.pitch + MathHelper.Pi / 2.0f);
                    cosPitch[c] = (float)Math.Cos(Game1.cars[c].carModel.pitch + MathHelper.Pi / 2.0f);
                    sinRoll[c] = (float)Math.Sin(-Game1.cars[c].carModel.roll);
                    cosRoll[c] = (float)Math.Cos(-Game1.cars[c].carModel.roll);
                }

                // For each body vertex: roll mixes X and Y, then pitch mixes Y and Z, then yaw
                // mixes X and Z, then the car's translation is added. Temporaries keep the value
                // that each pair overwrites first.
                for (int d = 0; d < carVertexData.Length; d += 8)
                {
                    // Duplicates copy the position their source vertex already received earlier in
                    // this same block.
                    if (carDuplicateVertices[d / 8] == -1)
                    {
                        allCarsVertexData[index].Position.X = carVertexData[d + 1] * sinRoll[c] + carVertexData[d] * cosRoll[c];
                        allCarsVertexData[index].Position.Y = carVertexData[d + 1] * cosRoll[c] - carVertexData[d] * sinRoll[c];
                        float positionYTemp = allCarsVertexData[index].Position.Y;
                        allCarsVertexData[index].Position.Y = carVertexData[d + 2] * cosPitch[c] + positionYTemp * sinPitch[c];
                        allCarsVertexData[index].Position.Z = carVertexData[d + 2] * sinPitch[c] - positionYTemp * cosPitch[c];
                        float positionXTemp = allCarsVertexData[index].Position.X;
                        allCarsVertexData[index].Position.X = positionXTemp * cosYaw[c] - allCarsVertexData[index].Position.Z * sinYaw[c];
                        allCarsVertexData[index].Position.Z = positionXTemp * sinYaw[c] + allCarsVertexData[index].Position.Z * cosYaw[c];
                        allCarsVertexData[index++].Position += carTranslation[c];
                    }
                    else
                        allCarsVertexData[index++].Position = allCarsVertexData[index - (d / 8 - carDuplicateVertices[d / 8])].Position;
                }

                // The steering angle is turningAmount / 0.0185 radians. The ghost gets no steering
                // turn.
                float steeringSin;
                float steeringCos;
                if (c == carCount - 1 && Race.ghostCarExists)
                {
                    steeringSin = 0;
                    steeringCos = 1;
                }
                else
                {
                    steeringSin = (float)Math.Sin(Game1.cars[c].turningAmount / 0.0185f);
                    steeringCos = (float)Math.Cos(Game1.cars[c].turningAmount / 0.0185f);
                }
                // For each steering wheel vertex: scale X and Y by the avatar's scale (not for the
                // ghost), turn about Z by the steering angle, move by fixed offsets into place,
                // then apply the body's roll, pitch, yaw and translation.
                for (int d = 0; d < currentSteeringWheel.Length; d += 8)
                {
                    if (c != carCount - 1 || !Race.ghostCarExists)
                    {
                        currentSteeringWheel[d] *= Game1.cars[c].avatar.steeringWheelScale;
                        currentSteeringWheel[d + 1] *= Game1.cars[c].avatar.steeringWheelScale;
                    }
                    float carXTemp = currentSteeringWheel[d];
                    currentSteeringWheel[d] = currentSteeringWheel[d + 1] * steeringSin + currentSteeringWheel[d] * steeringCos;
                    currentSteeringWheel[d + 1] = currentSteeringWheel[d + 1] * steeringCos - carXTemp * steeringSin;
                    // The offset comes after the steering turn, so the wheel turns about its own
                    // centre rather than the car's origin.
                    currentSteeringWheel[d + 1] += 0.056f;
                    currentSteeringWheel[d + 2] -= 0.069f;
                    carXTemp = currentSteeringWheel[d];
                    currentSteeringWheel[d] = currentSteeringWheel[d + 1] * sinRoll[c] + currentSteeringWheel[d] * cosRoll[c];
                    currentSteeringWheel[d + 1] = currentSteeringWheel[d + 1] * cosRoll[c] - carXTemp * sinRoll[c];
                    float carYTemp = currentSteeringWheel[d + 1];
                    currentSteeringWheel[d + 1] = currentSteeringWheel[d + 2] * cosPitch[c] + currentSteeringWheel[d + 1] * sinPitch[c];
                    currentSteeringWheel[d + 2] = currentSteeringWheel[d + 2] * sinPitch[c] - carYTemp * cosPitch[c];
                    carXTemp = currentSteeringWheel[d];
                    currentSteeringWheel[d] = currentSteeringWheel[d] * cosYaw[c] - currentSteeringWheel[d + 2] * sinYaw[c];
                    currentSteeringWheel[d + 2] = carXTemp * sinYaw[c] + currentSteeringWheel[d + 2] * cosYaw[c];

                    allCarsVertexData[index].Position.X = currentSteeringWheel[d] + carTranslation[c].X;
                    allCarsVertexData[index].Position.Y = currentSteeringWheel[d + 1] + carTranslation[c].Y;
                    allCarsVertexData[index++].Position.Z = currentSteeringWheel[d + 2] + carTranslation[c].Z;
                }

                // The wheels are numbered 0 front left, 1 front right, 2 back left and 3 back
                // right, and their copies are written in that order.
                for (int w = 0; w < 4; w++)
                {
                    Vector3 wheelTranslation;
                    float wheelSinYaw;
                    float wheelCosYaw;
                    float wheelSinPitch;
                    float wheelCosPitch;
                    float wheelSinRoll;
                    float wheelCosRoll;
                    if (c != carCount - 1 || !Race.ghostCarExists)
                    {
                        // Each wheel's world centre is its offset matrix carried through the car
                        // matrix.
                        GameModel wheel = (w == 0 ? Game1.cars[c].frontLeftWheel : (w == 1 ? Game1.cars[c].frontRightWheel : (w == 2 ? Game1.cars[c].backLeftWheel : Game1.cars[c].backRightWheel)));
                        wheelTranslation = (wheel.offsetPositionMatrix * carMatrix).Translation;
                        // Right wheels (1 and 3) get an extra half turn of yaw and an opposite
                        // roll sign, so the single wheel mesh serves both sides.
                        float positionOffsetRotation = (w == 1 || w == 3) ? MathHelper.Pi : 0;
                        wheelSinYaw = (float)Math.Sin(-wheel.yaw - wheel.offsetYaw + positionOffsetRotation);
                        wheelCosYaw = (float)Math.Cos(-wheel.yaw - wheel.offsetYaw + positionOffsetRotation);
                        wheelSinPitch = (float)Math.Sin(wheel.pitch + wheel.offsetPitch);
                        wheelCosPitch = (float)Math.Cos(wheel.pitch + wheel.offsetPitch);
                        if (w == 1 || w == 3)
                        {
                            wheelSinRoll = (float)Math.Sin(wheel.roll + wheel.offsetRoll);
                            wheelCosRoll = (float)Math.Cos(wheel.roll + wheel.offsetRoll);
                        }
                        else
                        {
                            wheelSinRoll = (float)Math.Sin(-wheel.roll - wheel.offsetRoll);
                            wheelCosRoll = (float)Math.Cos(-wheel.roll - wheel.offsetRoll);
                        }
                    }
                    else
                    {
                        // The ghost's wheels take the body angles and fixed offsets from the car
                        // origin: ±0.07375 in X at the front, ±0.081125 at the back, and
                        // ±0.1174743 in Z.
                        wheelSinYaw = sinYaw[c];
                        wheelCosYaw = cosYaw[c];
                        wheelSinPitch = sinPitch[c];
                        wheelCosPitch = cosPitch[c];
                        wheelSinRoll = sinRoll[c];
                        wheelCosRoll = cosRoll[c];

                        if (w == 0)
                            wheelTranslation = (Matrix.CreateTranslation(0.07375f, 0f, 0.1174743f) * carMatrix).Translation;
                        else if (w == 1)
                            wheelTranslation = (Matrix.CreateTranslation(-0.07375f, 0f, 0.1174743f) * carMatrix).Translation;
                        else if (w == 2)
                            wheelTranslation = (Matrix.CreateTranslation(0.081125f, 0f, -0.1174743f) * carMatrix).Translation;
                        else
                            wheelTranslation = (Matrix.CreateTranslation(-0.081125f, 0f, -0.1174743f) * carMatrix).Translation;
                    }
                    // For each wheel vertex: pitch mixes Y and Z first, then roll mixes X and Y,
                    // then yaw mixes X and Z, an order different from the body's. Duplicates copy
                    // their source position, as for the body.
                    for (int d = 0; d < wheelVertexData.Length; d += 8)
                    {
                        if (wheelDuplicateVertices[d / 8] == -1)
                        {
                            allCarsVertexData[index].Position.Y = wheelVertexData[d + 2] * wheelCosPitch + wheelVertexData[d + 1] * wheelSinPitch;
                            allCarsVertexData[index].Position.Z = wheelVertexData[d + 2] * wheelSinPitch - wheelVertexData[d + 1] * wheelCosPitch;
                            allCarsVertexData[index].Position.X = allCarsVertexData[index].Position.Y * wheelSinRoll + wheelVertexData[d] * wheelCosRoll;
                            allCarsVertexData[index].Position.Y = allCarsVertexData[index].Position.Y * wheelCosRoll - wheelVertexData[d] * wheelSinRoll;
                            float carXTemp = allCarsVertexData[index].Position.X;
                            allCarsVertexData[index].Position.X = carXTemp * wheelCosYaw - allCarsVertexData[index].Position.Z * wheelSinYaw;
                            allCarsVertexData[index].Position.Z = carXTemp * wheelSinYaw + allCarsVertexData[index].Position.Z * wheelCosYaw;
                            allCarsVertexData[index++].Position += wheelTranslation;
                        }
                        else
                            allCarsVertexData[index++].Position = allCarsVertexData[index - (d / 8 - wheelDuplicateVertices[d / 8])].Position;
                    }
                }
            }

            // Shadow blocks start after every car slot, matching the index layout, however many
            // slots were drawn this frame.
            index = totalCarVertices * Game1.cars.Length;
            // Loops over non-ghost slots only, so the ghost gets no shadow. It reuses the
            // trigonometry and translations stored by the car pass.
            for (int c = 0; c < (Race.qualifyingLap ? Camera.activeCameras : Car.activeCars); c++)
            {
                // Resets the shadow scratch copy, because the previous car's transform overwrote
                // it.
                Array.Copy(carShadowVertexData, currentCarShadow, carShadowVertexData.Length);

                // Maps the heading plus a share of the drift to one of 128 steps around the
                // circle. The step picks a cell in a 16-wide grid of shadow images. For example,
                // yaw 0 with no drift gives step 64, a texture offset of (0, 0.25), and
                // xIsPositive true.
                int shadowHeadingStep = (int)((MathHelper.Pi - MathHelper.WrapAngle(Game1.cars[c].carModel.yaw + Game1.cars[c].driftAmount / 100)) * 128 / MathHelper.TwoPi);
                float shadowTextureX = (shadowHeadingStep % 16) / 16.0f;
                float shadowTextureY = (shadowHeadingStep / 16) / 16.0f;
                // xIsPositive is true for steps 16 to 79.
                bool xIsPositive = (shadowHeadingStep >= 16 && shadowHeadingStep < 80);

                // Shadow vertices are rotated like the body, but their Y is replaced below by a
                // ground height.
                for (int i = 0; i < currentCarShadow.Length; i += 8)
                {
                    float carXTemp = currentCarShadow[i];
                    currentCarShadow[i] = currentCarShadow[i + 1] * sinRoll[c] + currentCarShadow[i] * cosRoll[c];
                    currentCarShadow[i + 1] = currentCarShadow[i + 1] * cosRoll[c] - carXTemp * sinRoll[c];
                    float carYTemp = currentCarShadow[i + 1];
                    currentCarShadow[i + 1] = currentCarShadow[i + 2] * cosPitch[c] + currentCarShadow[i + 1] * sinPitch[c];
                    currentCarShadow[i + 2] = currentCarShadow[i + 2] * sinPitch[c] - carYTemp * cosPitch[c];
                    carXTemp = currentCarShadow[i];
                    currentCarShadow[i] = currentCarShadow[i] * cosYaw[c] - currentCarShadow[i + 2] * sinYaw[c];
                    currentCarShadow[i + 2] = carXTemp * sinYaw[c] + currentCarShadow[i + 2] * cosYaw[c];

                    // Game1.inactiveCar serves as scratch for the height lookup and is overwritten
                    // for each vertex.
                    if (Game1.gameState == GameState.Race)
                    {
                        // Only a vertex with X > -1.25 (when xIsPositive) or X < 1.25 (otherwise)
                        // gets a track lookup. Other vertices, and every vertex outside a race,
                        // take the car's own height.
                        if ((xIsPositive || currentCarShadow[i] < 1.25f) && (!xIsPositive || currentCarShadow[i] > -1.25f))
                        {
                            // A car with pitch and roll both under 0.001 uses its own height
                            // without a lookup.
                            if (Math.Abs(Game1.cars[c].carModel.pitch) < 0.001f && Math.Abs(Game1.cars[c].carModel.roll) < 0.001f)
                                Game1.inactiveCar.height = Game1.cars[c].height;
                            else
                            {
                                Vector3 vector = new Vector3(currentCarShadow[i] + carTranslation[c].X, currentCarShadow[i + 1] + carTranslation[c].Y, currentCarShadow[i + 2] + carTranslation[c].Z);
                                // The search starts from the car's own collision index.
                                Game1.inactiveCar.trackCollisionIndex = Game1.cars[c].trackCollisionIndex;
                                Game1.inactiveCar.getTrackCollisionIndex(vector);
                                // If no collision entry is found (-1), the shadow is placed one
                                // unit below the car.
                                if (Game1.inactiveCar.trackCollisionIndex == -1)
                                    Game1.inactiveCar.height = Game1.cars[c].height - 1.0f;
                                else
                                {
                                    // Close to the centre, on an entry whose two compared values
                                    // match within 0.001, the car's height is reused; otherwise
                                    // the height is computed at the vertex itself.
                                    if (Game1.cars[c].distanceFromCentre < 0.4f && Math.Abs(TrackConstants.trackCollision[Race.track][Game1.inactiveCar.trackCollisionIndex + 4] - TrackConstants.trackCollision[Race.track][Game1.inactiveCar.trackCollisionIndex + 11]) < 0.001f)
                                        Game1.inactiveCar.height = Game1.cars[c].height;
                                    else
                                        Game1.inactiveCar.setHeightAndDistanceFromCentreAndTrackAngle(vector, true);
                                }
                            }
                        }
                        else
                            Game1.inactiveCar.height = Game1.cars[c].height;
                    }
                    else
                        Game1.inactiveCar.height = Game1.cars[c].height;

                    allCarsVertexData[index].Position.X = currentCarShadow[i] + carTranslation[c].X;
                    // Sits a fixed 0.0475 below the ground height. For example, a height of 2.0
                    // gives 1.9525.
                    allCarsVertexData[index].Position.Y = Game1.inactiveCar.height - 0.0475f;
                    allCarsVertexData[index].Position.Z = currentCarShadow[i + 2] + carTranslation[c].Z;
                    // Shifts the texture coordinate into the grid cell chosen from the heading.
                    allCarsVertexData[index].TextureCoordinate.X = currentCarShadow[i + 6] + shadowTextureX;
                    allCarsVertexData[index++].TextureCoordinate.Y = currentCarShadow[i + 7] + shadowTextureY;
                }
            }

            // The shadow and ghost effects copy this projection later.
            effect.Projection = Camera.getProjection();

            // Uploads into the buffer that was not used last frame.
            if (usingBuffer1)
            {
                carVertexBuffer1.SetData(allCarsVertexData, 0, allCarsVertexData.Length);
                game.GraphicsDevice.SetVertexBuffer(carVertexBuffer1);
            }
            else
            {
                carVertexBuffer2.SetData(allCarsVertexData, 0, allCarsVertexData.Length);
                game.GraphicsDevice.SetVertexBuffer(carVertexBuffer2);
            }
            usingBuffer1 = !usingBuffer1;
            game.GraphicsDevice.Indices = carIndexBuffer;

            // Each camera gets its own viewport and view. The cars, shadows and ghost are drawn
            // once per camera.
            for (int i = 0; i < Camera.activeCameras; i++)
            {
                game.GraphicsDevice.Viewport = Camera.getViewport(i, false);
                effect.View = Game1.cameras[i].view;
                effect.EnableDefaultLighting();
                for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                {
                    effect.CurrentTechnique.Passes[j].Apply();

                    // In a qualifying lap only slot i is drawn: vertices from totalCarVertices*i
                    // and indices from 3*totalCarPrimitives*i. Otherwise, the first activeCars
                    // slots are drawn in one call.
                    if (Race.qualifyingLap)
                        game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, totalCarVertices * i, totalCarVertices, totalCarPrimitives * i * 3, totalCarPrimitives);
                    else
                        game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, totalCarVertices * Car.activeCars, 0, totalCarPrimitives * Car.activeCars);

                    //For the shadow
                    shadowEffect.View = effect.View;
                    shadowEffect.Projection = effect.Projection;
                    shadowEffect.CurrentTechnique.Passes[0].Apply();
                    game.GraphicsDevice.DepthStencilState = shadowDepthStencilState;
                    game.GraphicsDevice.BlendState = shadowBlendState;
                    // Shadow ranges are chosen the same way, but inside the shadow region that
                    // follows every car block.
                    if (Race.qualifyingLap)
                        game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, totalCarVertices * Game1.cars.Length + totalShadowVertices * i, totalShadowVertices, totalCarPrimitives * Game1.cars.Length * 3 + totalShadowPrimitives * i * 3, totalShadowPrimitives);
                    else
                        game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, totalCarVertices * Game1.cars.Length, totalShadowVertices * Car.activeCars, totalCarPrimitives * Game1.cars.Length * 3, totalShadowPrimitives * Car.activeCars);

                    // Turns the stencil off and restores normal alpha blending, which the ghost
                    // and later drawing rely on.
                    game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                    game.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
                }

                // Draws the ghost after NonPremultiplied blending has been restored, so its Alpha
                // takes effect. In a qualifying lap its block is slot activeCameras; otherwise it
                // is block 1.
                if (Race.ghostCarExists && ghostCarEffect.Alpha > 0.0f)
                {
                    ghostCarEffect.View = Game1.cameras[i].view;
                    ghostCarEffect.Projection = effect.Projection;
                    for (int j = 0; j < ghostCarEffect.CurrentTechnique.Passes.Count; j++)
                    {
                        ghostCarEffect.CurrentTechnique.Passes[j].Apply();

                        if (Race.qualifyingLap)
                            game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, totalCarVertices * Camera.activeCameras, totalCarVertices, totalCarPrimitives * Camera.activeCameras * 3, totalCarPrimitives);
                        else
                            game.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, totalCarVertices, totalCarVertices, totalCarPrimitives * 3, totalCarPrimitives);
                    }
                }
            }
            // XNA refuses SetData on a vertex buffer that is still set on the device, so unbinding
            // here lets a later frame upload into this buffer.
            game.GraphicsDevice.SetVertexBuffer(null);

            base.Draw(gameTime);
        }
    }
}
