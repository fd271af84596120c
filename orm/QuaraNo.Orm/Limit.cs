namespace QuaraNo.Orm;

/// <summary>
/// At most MaxRows rows, skipping the first StartRow.
/// </summary>
public class Limit(int startRow, int maxRows)
{
	public int StartRow { get; } = startRow;

	public int MaxRows { get; } = maxRows;
}
