namespace QuaraNo.Orm;

/// <summary>
/// The outcome of a provider call; an error is reported here instead of thrown.
/// </summary>
public class ProviderResult(bool ok)
{
	public ProviderResult()
	 : this(false)
	{
	}

	public bool OK { get; set; } = ok;

	public string Error { get; set; }

	public Exception Ex { get; set; }

	public string Sql { get; set; }

	public int AffectedRows { get; set; }

	public void Set(bool ok)
	{
		OK = ok;
	}

	public void Set(Exception e)
	{
		OK = false;
		Error = e.Message;
		Ex = e;
	}

	public void Set(ProviderResult result)
	{
		OK = result.OK;
		Error = result.Error;
		Ex = result.Ex;
		Sql = result.Sql;
		AffectedRows = result.AffectedRows;
	}
}
