// Stand-in for XInputDotNetPure, not the real library: the gamepad device is not rebuilt, so no pad is ever connected and nothing is pressed.
namespace XInputDotNetPure
{
	public enum PlayerIndex
	{
		One,
		Two,
		Three,
		Four
	}

	// Released first, so a blank state has nothing pressed.
	public enum ButtonState
	{
		Released,
		Pressed
	}

	public struct GamePadButtons
	{
		public ButtonState A;
		public ButtonState B;
		public ButtonState X;
		public ButtonState Y;
		public ButtonState Back;
		public ButtonState Start;
		public ButtonState LeftShoulder;
		public ButtonState RightShoulder;
		public ButtonState LeftStick;
		public ButtonState RightStick;
	}

	public struct GamePadDPad
	{
		public ButtonState Up;
		public ButtonState Down;
		public ButtonState Left;
		public ButtonState Right;
	}

	public struct GamePadThumbSticks
	{
		public struct StickValue
		{
			public float X;
			public float Y;
		}

		public StickValue Left;
		public StickValue Right;
	}

	public struct GamePadTriggers
	{
		public float Left;
		public float Right;
	}

	public struct GamePadState
	{
		public bool IsConnected;
		public GamePadButtons Buttons;
		public GamePadDPad DPad;
		public GamePadThumbSticks ThumbSticks;
		public GamePadTriggers Triggers;
	}

	public static class GamePad
	{
		public static GamePadState GetState(PlayerIndex playerIndex)
		{
			return new GamePadState();
		}

		public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
		{
		}
	}
}
