/*
 * Status of a server reply: the third header byte of a GraphoResponsePacket, or a code the client
 * sets itself when no valid reply came. The callers name success and failure in several ways;
 * those names are one value each.
 */
namespace QuateVia.connection
{
	public enum GraphoStatusCode : byte
	{
		Succeeded = 0,
		OK = Succeeded,
		Success = Succeeded,
		SUCCESS = Succeeded,
		SUCCESSFUL_RESPONSE = Succeeded,
		STATUS_OK = Succeeded,
		DONE = Succeeded,

		/// <summary>
		/// No reply, or a reply that could not be read.
		/// </summary>
		ERROR = 1,
		CommunicationFailedOrInvalidResponse = ERROR,
		ServerNotFound = ERROR,
		NoServerConnection = ERROR,
		CONNECTION_RESPONSE_ERROR = ERROR,

		RESPONSEREFUSED = 2,
		TIMEOUT = 3,
		UNAVAILABLE = 4,
		INTERNALHTTPERROR = 5,
		DebugServer = 6,
		ServerIsNotHosting = 7,

		NotAuthorized = 10,
		NotAuthenticated = 11,
		BadAuthentication = 12,
		AUTHDENIED = 13,
		INVALIDAUTHTOKEN = 14,
		INVALIDTOKEN = 15,
		TOKENEXPIRED = 16,
		INVALIDREFRESHTOKEN = 17,
		InvalidRefreshToken = INVALIDREFRESHTOKEN,
		INVALIDACCESSKEY = 18,
		TOKEN_NAME_WRONG = 19,
		INACTIVATEDEVICE = 20,
		LOGINBRUTED = 21,
		LOGIN2FACTORMAILSENT = 22,
		LOGIN2FACTORBAD = 23,
		WrongUserNMB = 24,
		NO_ACCESS = 25,
		PossibleHackingAttempt = 26,

		InvalidEmailAddress = 30,
		InvalidEmail = 31,
		PasswordNotComplexEnough = 32,
		TooManySignupsFromMachine = 33,
		TooManyCreatedPlayersForApp = 34,
		ERR_INVALID_NAME = 35,

		NotFound = 40,
		NOT_FOUND = NotFound,
		DBObjectAlreadyExists = 41,
		ERR_NO_RELATIONSHIP = 42,
		INVALID_REQUEST = 43,
		INCONSISTENTDATA = 44,
		STATE_CONFLICT = 45,
		NO_NEW_DATA = 46,
		NOSPACE = 47,
		ResearchCodeSizeOverLimit = 48,
		RequestedProcessingAlreadyDone = 49,

		DataClaimedOlderThanServerData = 50,
		DataClaimedLocalGraphoPointsLessThanServerGraphoPoints = 51,
		DataClaimedReadonly = 52,
		Far_KO = 53
	}
}
