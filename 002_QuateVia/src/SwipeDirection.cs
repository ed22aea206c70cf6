	/// <summary>
	/// Swipe directions with fixed values. DIAGONAL is zero and so is the default.
	/// </summary>
	public enum SwipeDirection
	{
		DIAGONAL = 0, UP = 1, DOWN = 2, LEFT = 3, RIGHT = 4
	}
