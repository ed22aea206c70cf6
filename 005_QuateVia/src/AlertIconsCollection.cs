/*
 * The icon and colour shown for each alert level of a player.
 */
using System;

[Serializable]
public class AlertIconsCollection
{
	public AlertIconInfo noAlert;
	public AlertIconInfo lowAlert;
	public AlertIconInfo mediumAlert;
	public AlertIconInfo highAlert;
}
