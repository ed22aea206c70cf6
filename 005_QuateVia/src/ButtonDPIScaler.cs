/*
 * Sets up the shared DPI scaler for buttons: scaled by height to between the configured minimum
 * button size and 2.2 cm, and no taller than 15% of the screen height.
 */
using QuateVia.game;
using UnityEngine;

public class ButtonDPIScaler : ComponentDPIScaler
{
    /// <summary>
    /// These values are set before base.Awake and replace whatever the inspector held, before any
    /// scaling runs.
    /// </summary>
    protected override void Awake()
    {
        constraintDirection = ConstraintDirection.Height;
        constrainToPhysicalSize = true;
        minSizeCM = GameSettings.uiSettings.minButtonSizeCM;
        maxSizeCm = 2.2f;
        constrainToPercentage = true;
        constrainPercentageVertical = .15f;
        constrainPercentageHorizontal = 0;
        base.Awake();
    }
}
