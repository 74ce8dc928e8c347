// Stand-in for the console's avatar service and renderer (XNA 3.1 AvatarDescription,
// AvatarRenderer, AvatarAnimation), which MonoGame does not have. A description is a block of
// bytes; the renderer keeps its matrices and draws nothing, as missing art is blank; an
// animation has a length and a position that Update advances, so the game can time it.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
	public enum AvatarAnimationPreset { Stand0, Stand1, Stand2, Stand3, Stand4, Celebrate, Wave, Clap, MaleAngry, MaleCry, MaleSurprised, MaleYawn, MaleIdleStretch }

	public class AvatarDescription
	{
		static Random random = new Random();

		public byte[] Description { get; private set; }

		public bool IsValid { get { return Description.Length > 0; } }

		public AvatarDescription(byte[] description)
		{
			Description = description;
		}

		public static AvatarDescription CreateRandom()
		{
			byte[] description = new byte[1021];
			random.NextBytes(description);
			return new AvatarDescription(description);
		}
	}

	public class AvatarAnimation
	{
		public TimeSpan Length { get; private set; }
		public TimeSpan CurrentPosition { get; private set; }

		public AvatarAnimation(AvatarAnimationPreset preset)
		{
			Length = TimeSpan.FromSeconds(2);
		}

		public void Update(TimeSpan elapsedAnimationTime, bool loop)
		{
			CurrentPosition += elapsedAnimationTime;
			if (CurrentPosition >= Length)
				CurrentPosition = loop ? TimeSpan.FromTicks(CurrentPosition.Ticks % Length.Ticks) : Length;
		}
	}

	public class AvatarRenderer : IDisposable
	{
		public Matrix World { get; set; }
		public Matrix View { get; set; }
		public Matrix Projection { get; set; }

		public AvatarRenderer(AvatarDescription avatarDescription)
		{
		}

		public void Draw(AvatarAnimation animation)
		{
		}

		public void Dispose()
		{
		}
	}
}
