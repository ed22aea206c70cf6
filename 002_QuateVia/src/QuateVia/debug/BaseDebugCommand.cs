/*
 * Fires a callback once when a key goes down while every listed modifier is held, and the owner
 * must call Update every frame. Right Control also satisfies a Left Control modifier. For example,
 * modifiers {LeftControl, LeftShift} with key D fire on RightCtrl+Shift+D.
 */
using UnityEngine;

namespace QuateVia.debug {
    /// <summary>
    /// Basic debug logic for checking debug features
    /// Could maybe use bindings framework instead, but i didn't want to depend on it
    /// </summary>
    public class BaseDebugCommand
    {
		public KeyCode[] modifiers; //list of modifier keycodes
		public KeyCode key; //keycode to check to trigger the command
		public DefaultDelegate method; //method to invoke if triggered
	    
		public BaseDebugCommand(DefaultDelegate method, KeyCode key, params KeyCode[] modifiers)
	    {
		    this.method = method;
		    this.key = key;
		    this.modifiers = modifiers;
	    }
	    
		public void Update()
		{
			if (modifiers != null)
			{
				foreach (var mod in modifiers)
				{
					if (!Input.GetKey(mod))
					{
						if (mod == KeyCode.LeftControl && Input.GetKey(KeyCode.RightControl))
						{
							//Nop
						}
						else
						{
							return;
						}
					}
				}
			}
			
			// GetKeyDown is true only on the frame the key is pressed, so holding the key fires
			// once.
			if (Input.GetKeyDown(key))
			{
				method();
			}
		}
    }
}
