/*
 * Told of a player whose data PlayerHandler deleted.
 */
namespace QuateVia.player
{
	public delegate void PlayerDeletedListener(Player player);
}
