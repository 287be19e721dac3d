// Stand-in for Amazon GameCircle's AGSPlayerClient (outside service): plain; there is no network, so the local-player request answers with an error.
using System;

public static class AGSPlayerClient
{
	public static event Action<AGSRequestPlayerResponse> RequestLocalPlayerCompleted;

	public static void RequestLocalPlayer()
	{
		if (RequestLocalPlayerCompleted != null)
		{
			AGSRequestPlayerResponse response = new AGSRequestPlayerResponse();
			response.error = AGSClient.ServiceNotReadyError;
			// Answers at once, inside the call, while GameCircle answers later through its
			// callback.
			RequestLocalPlayerCompleted(response);
		}
	}
}
