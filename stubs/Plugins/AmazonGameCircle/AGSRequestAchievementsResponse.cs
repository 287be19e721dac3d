// Stand-in for Amazon GameCircle's AGSRequestAchievementsResponse (outside service): the answer to an achievements request.
using System.Collections.Generic;

public class AGSRequestAchievementsResponse : AGSRequestResponse
{
	public List<AGSAchievement> achievements = new List<AGSAchievement>();
}
