/*
 * Commands a client request carries in the third header byte of its GraphoRequestPacket. The
 * lower-case ones go to the account server, the others to the game and log servers.
 */
namespace QuateVia.connection
{
	public enum GraphoServerCommands : byte
	{
		BEACONGETTIME = 1,
		VALIDATE_CODE = 2,
		ADD_GROUP = 3,
		UPDATE_GROUP = 4,
		CHANGE_GROUP_NAME = 5,
		REMOVE_GROUP = 6,
		REGISTER_PLAYER = 7,
		CHANGE_PLAYER_NAME = 8,
		GET_GROUPS_AND_PLAYERS = 9,
		GET_PLAYERS = 10,
		GET_RESEARCH_CODES = 11,
		GET_PLAYER_PROFILES = 12,
		SEND_MINILOGS = 13,
		GET_MINILOGS = 14,
		SET_GAMESTATE = 15,
		GET_GAMESTATE = 16,
		GET_PLAYER_TOKEN = 17,
		GET_PLAYERIDS_RESEARCH = 18,
		GET_USER_SETTINGS = 19,
		SET_USER_SETTINGS = 20,
		SHARE_PLAYER_GROUP = 21,
		SHARE_PLAYER = 22,
		LIST_PENDING_SHARES = 23,
		LIST_CREATED_SHARES = 24,
		CONFIRM_SHARE = 25,
		SET_PLAYER_PIN = 26,

		StreamPlayerLogs = 40,
		GetPlayerLogs = 41,

		registeruser = 60,
		login = 61,
		refresh = 62,
		removerefresh = 63,
		changepassword = 64,
		deleteuser = 65,
		passwordrequest = 66,
		verifypassword = 67
	}
}
