// Stand-in for XInputDotNetPure, the wrapper of the XInput gamepad driver, which needs Windows and
// real pads: four pads whose states the host sets, and the motor values that the game sets, kept
// for the host to read. A state never set is a disconnected pad with nothing pressed.
namespace XInputDotNetPure
{
	public enum PlayerIndex { One, Two, Three, Four }

	public enum ButtonState { Released, Pressed }

	public struct GamePadButtons {
		public ButtonState A, B, X, Y, Start, LeftShoulder, RightShoulder;
	}

	public struct GamePadThumbSticks {
		public StickValue Left;

		public struct StickValue {
			public float X;
		}
	}

	public struct GamePadState {
		public bool IsConnected;
		public GamePadButtons Buttons;
		public GamePadThumbSticks ThumbSticks;
	}

	public static class GamePad {
		public static readonly GamePadState[] States = new GamePadState[4];
		/// <summary>
		/// The left and right motor of each pad, as the game last set them.
		/// </summary>
		public static readonly float[,] Vibrations = new float[4, 2];

		public static GamePadState GetState (PlayerIndex playerIndex) {
			return States[(int)playerIndex];
		}

		public static void SetVibration (PlayerIndex playerIndex, float leftMotor, float rightMotor) {
			Vibrations[(int)playerIndex, 0] = leftMotor;
			Vibrations[(int)playerIndex, 1] = rightMotor;
		}
	}
}
