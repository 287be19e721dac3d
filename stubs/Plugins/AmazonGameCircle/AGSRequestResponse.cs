// Stand-in for Amazon GameCircle's AGSRequestResponse (outside service): the base of the request answers; an answer with an error text is a failure.
public class AGSRequestResponse
{
	public string error;

	public bool IsError()
	{
		return !string.IsNullOrEmpty(error);
	}
}
