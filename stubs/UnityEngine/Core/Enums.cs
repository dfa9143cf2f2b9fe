// Stand-in for UnityEngine (engine): platform, device and input enums, editor attributes.
using System;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
		French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
		Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian,
		Vietnamese, Unknown, Hungarian = Hugarian
	}
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	/// <summary>
	/// Only a subset of Unity's key codes is declared here; Unity also defines keys such as the
	/// function keys, keypad keys and Mouse1 to Mouse6, which are absent.
	/// </summary>
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Mouse0 = 323, Menu = 319
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		internal Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent, Type requiredComponent2 = null, Type requiredComponent3 = null)
		{
			m_Type0 = requiredComponent;
			m_Type1 = requiredComponent2;
			m_Type2 = requiredComponent3;
		}
	}
	public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	public class ExecuteInEditMode : Attribute { }
	public class HideInInspector : Attribute { }
	/// <summary>
	/// The header text is discarded here, whereas Unity keeps it in the attribute's header field.
	/// </summary>
	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
}
