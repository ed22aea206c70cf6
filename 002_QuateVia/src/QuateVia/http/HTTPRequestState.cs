/*
 * Stages of an HTTP request, from None through TCP and SSL setup to Done.
 */
using UnityEngine;

namespace QuateVia.http
{
	public enum HTTPRequestState
	{
		None,
		Initializing,
		StartSend,
		ConnectingTCP,
		ConnectedTCP,
		OpenSSL,
		ConnectSSL,
		ConnectedSSL,
		Writing,
		Reading,
		Done,
		Finished = Done
	}
}
