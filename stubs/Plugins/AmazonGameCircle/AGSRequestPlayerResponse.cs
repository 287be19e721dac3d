// Stand-in for Amazon GameCircle's AGSRequestPlayerResponse (outside service): the answer to a local-player request.
public class AGSRequestPlayerResponse : AGSRequestResponse
{
	public AGSPlayer player;
}
