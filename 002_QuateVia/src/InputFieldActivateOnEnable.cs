/*
 * Focuses the assigned InputField every time this component is enabled, so it is ready for typing
 * without a tap.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A simple helper class to activate UI input field on enable of the given element.
/// </summary>
public class InputFieldActivateOnEnable : MonoBehaviour
{
	public InputField inputField;

	#region MonoBehaviour functions
	void OnEnable() {
		inputField.ActivateInputField();
	}
	#endregion
}
