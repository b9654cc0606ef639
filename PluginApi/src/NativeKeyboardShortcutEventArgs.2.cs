/*
 * Carries a keyboard shortcut to event handlers as a key, a keyboard layout id, a native data
 * string and a display name, all fixed at construction.
 */
namespace Zalbevan {

	using System;
	
	public class NativeKeyboardShortcutEventArgs : EventArgs
	{
		
		public KeyboardKey KeyboardKey { get; }
		
		public String DisplayName { get; }
		
		public UInt32 KeyboardLayoutId { get; }
		
		public String NativeData { get; }
		
		public NativeKeyboardShortcutEventArgs(KeyboardKey keyboardKey, UInt32 keyboardLayoutId, String nativeData, String displayName)
		{
			KeyboardKey = keyboardKey;
			KeyboardLayoutId = keyboardLayoutId;
			NativeData = nativeData;
			DisplayName = displayName;
		}
	}
}
