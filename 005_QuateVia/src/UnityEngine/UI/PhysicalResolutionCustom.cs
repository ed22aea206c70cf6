/*
 * Sets the Canvas scale factor so that one canvas unit matches one physical unit (a centimeter,
 * millimeter, inch, point or pica) on the current screen. OnEnable caches the Canvas and applies
 * the scale. Update then calls SetScaleFactor every frame, which does nothing unless the DPI
 * reported by ScreenDPI differs from the last value it saw.
 */
using UnityEngine.UI;

namespace UnityEngine.UI
{
	/// <summary>
	/// Scales the canvas based off the Screens resolution and optionally the users defined physical DPI.
	/// Usage: Simply add this component to your canvas object in place of CanvasScaler and choose the desired output unit.
	/// </summary>

	[RequireComponent(typeof(Canvas))]
	[ExecuteInEditMode]
	[AddComponentMenu("Layout/Physical Resolution (Custom)", 102)]
	public class PhysicalResolutionCustom : UnityEngine.EventSystems.UIBehaviour
	{
		public enum Unit {
			Centimeters,
			Millimeters,
			Inches,
			Points,
			Picas
		}

		[SerializeField] protected Unit m_Unit = Unit.Points;							/// Unit type of scaling.

		/// <summary>
		/// The unit type that the canvas will scale based off.
		/// </summary>

		public Unit unit { set { m_Unit = value; } get { return m_Unit; } }

		[SerializeField] protected float m_DefaultDPI = 96.0f;							/// Default DPI in the case it is not set by user or device.

		/// <summary>
		/// Allows for the DPI to be set in case the device or user does not have it defined.
		/// </summary>

		public float defaultDPI { set { m_DefaultDPI = value; } get { return m_DefaultDPI; } }

		private Canvas m_Canvas;

		protected PhysicalResolutionCustom() {}

		protected override void OnEnable()
		{
			m_Canvas = GetComponent<Canvas> ();

			SetScaleFactor ();
		}

		protected virtual void Update()
		{
			// Check for orientation or resolution change and set the scale factor
			SetScaleFactor ();
		}

		/// <summary>
		/// Starts at -1 so the first call always applies a scale. It stores the raw reported DPI,
		/// so changing unit or defaultDPI at runtime takes effect only when the reported DPI next
		/// changes.
		/// </summary>
		private float m_PrevDpi = -1.0f;		// When checking if we need to update, this is the previous DPI value.

		protected virtual void SetScaleFactor()
		{
			if (m_Canvas == null)
				return;
			
			float dpi = ScreenDPI.DPI;

			// Check if the value is the same as before. Useful for Update() calls for mobile device keyboard scrolling.
			if (dpi == m_PrevDpi)
				return;

			m_PrevDpi = dpi;

			// If the DPI value is 0 we use the default value instead.
			if (dpi == 0.0f)
				dpi = m_DefaultDPI;

			float unitsPerInch = 1.0f;

			switch (m_Unit) {
			case Unit.Centimeters:
				unitsPerInch = 2.54f;
				break;
			case Unit.Millimeters:
				unitsPerInch = 25.4f;
				break;
			case Unit.Inches:
				unitsPerInch = 1.0f;
				break;
			case Unit.Points:
				unitsPerInch = 72.0f;
				break;
			case Unit.Picas:
				unitsPerInch = 6.0f;
				break;
			}

			// Example: a 144 DPI screen in Points gives 144 / 72 = 2, so each canvas unit is 2
			// pixels, which is 1/72 inch on that screen.
			m_Canvas.scaleFactor = dpi / unitsPerInch;
		}
	}
}
