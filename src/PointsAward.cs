/// <summary>
/// Holds one points award result for a user: the points granted, the running total, the start and
/// end of the current level's point range, the level number and name, and a token count. The
/// constructor sets all of these once.
/// </summary>
public class PointsAward
{
    public int userId;
    
    public int pointsValue;
    
    public int currentPoints;
    
    public int levelPointsStart;
    
    public int levelPointsEnd;
    
    public int userLevel;
    
    public string levelName;
    
    public int tokens;
    
    public PointsAward(int userId, int pointsValue, int currentPoints, int levelPointsStart, int levelPointsEnd, int userLevel, string levelName, int tokens)
    {
        this.userId = userId;
        this.pointsValue = pointsValue;
        this.currentPoints = currentPoints;
        this.levelPointsStart = levelPointsStart;
        this.levelPointsEnd = levelPointsEnd;
        this.userLevel = userLevel;
        this.levelName = levelName;
        this.tokens = tokens;
    }
}
