/// <summary>
/// One challenge as sent by the server (GetUsersActiveChallenges / GetUsersCompletedChallenges).
/// status is "assigned", "started" or "complete"; rewardValue holds the points or tokens as text,
/// or the mesh id for a shape reward.
/// </summary>
public class Challenge
{
	/// <summary>
	/// The server's reward_type number: 0 points, 1 tokens, 2 shape.
	/// </summary>
	public enum RewardType
	{
		points = 0,
		tokens = 1,
		shape = 2
	}

	public int id;
	public string title;
	public string subtitle;
	public string description;
	public EnuDesignType module;
	public RewardType rewardType;
	public string rewardValue;
	public string designId;
	public string status;
	public bool newlyCompleted;
}
