using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace AvatarGrandPrix
{
    /// <summary>
    /// An avatar sitting in a car, or standing alone on the player selection screen when car is
    /// null. Drawn for one camera, or for every active camera when camera is -1.
    /// </summary>
    public class Avatar : DrawableGameComponent
    {
        public enum CustomAnimationTypes { Idle1, Idle2, Idle3, Idle4, Idle5, Celebrate, CelebrateFull, Wave, WaveFull, Clap, Annoyed, Disgruntled, SlightlyUnhappy, Surprised, Yawn, StretchArm }

        // The preset played for each custom animation type, in the order of the enum.
        static readonly AvatarAnimationPreset[] presets = { AvatarAnimationPreset.Stand0, AvatarAnimationPreset.Stand1, AvatarAnimationPreset.Stand2, AvatarAnimationPreset.Stand3, AvatarAnimationPreset.Stand4, AvatarAnimationPreset.Celebrate, AvatarAnimationPreset.Celebrate, AvatarAnimationPreset.Wave, AvatarAnimationPreset.Wave, AvatarAnimationPreset.Clap, AvatarAnimationPreset.MaleAngry, AvatarAnimationPreset.MaleAngry, AvatarAnimationPreset.MaleCry, AvatarAnimationPreset.MaleSurprised, AvatarAnimationPreset.MaleYawn, AvatarAnimationPreset.MaleIdleStretch };

        public bool active;
        public int camera;
        public Vector3 avatarWorldTranslation;
        public float pitch, yaw, roll;
        public float targetHeadTurn;
        public float steeringWheelScale = 1;
        /// <summary>
        /// The CustomAnimationTypes value running, or -1 when none is.
        /// </summary>
        public int customAnimation = -1;
        public AvatarDescription avatarDescription;

        AvatarRenderer avatarRenderer;
        AvatarAnimation animation = new AvatarAnimation(AvatarAnimationPreset.Stand0);

        public Avatar(Game game, int camera, Car car)
            : base(game)
        {
            this.camera = camera;
            newRandom();
        }

        public void setAvatar(byte[] description)
        {
            avatarDescription = new AvatarDescription(description);
            avatarRenderer = new AvatarRenderer(avatarDescription);
        }

        public void newRandom()
        {
            setAvatar(AvatarDescription.CreateRandom().Description);
        }

        /// <summary>
        /// Starts an animation. When cutIn is false, an animation already running is left to end.
        /// </summary>
        public void performCustomAnimation(CustomAnimationTypes type, bool cutIn)
        {
            if (!cutIn && customAnimation != -1)
                return;

            customAnimation = (int)type;
            animation = new AvatarAnimation(presets[customAnimation]);
        }

        public override void Update(GameTime gameTime)
        {
            if (customAnimation != -1)
            {
                animation.Update(gameTime.ElapsedGameTime, false);
                if (animation.CurrentPosition >= animation.Length)
                    customAnimation = -1;
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!active)
                return;

            avatarRenderer.World = Matrix.CreateFromYawPitchRoll(yaw, pitch, roll) * Matrix.CreateTranslation(avatarWorldTranslation);
            avatarRenderer.Projection = Camera.getProjection();
            for (int i = (camera == -1 ? 0 : camera); i < (camera == -1 ? Camera.activeCameras : camera + 1); i++)
            {
                GraphicsDevice.Viewport = Camera.getViewport(i, false);
                avatarRenderer.View = Game1.cameras[i].view;
                avatarRenderer.Draw(animation);
            }
            base.Draw(gameTime);
        }
    }
}
