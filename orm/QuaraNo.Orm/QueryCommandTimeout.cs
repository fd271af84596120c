namespace QuaraNo.Orm;

/// <summary>
/// Seconds that a command may run; a null timeout keeps the connection's default.
/// </summary>
public class QueryCommandTimeout(int seconds)
{
	public int Seconds { get; } = seconds;
}
