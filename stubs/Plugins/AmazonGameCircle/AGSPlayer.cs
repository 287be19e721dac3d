// Stand-in for Amazon GameCircle's AGSPlayer (outside service): a signed-in player's id and alias.
public class AGSPlayer
{
	public string playerId;
	public string alias;
}
