/// <summary>
/// A record of the install data. Each kind of record tells its kind by TypeCode.
/// </summary>
internal abstract class RecordBase
{
	public virtual byte TypeCode
	{
		get
		{
			return 0;
		}
	}
}
internal sealed class RecordGroup : RecordBase
{
}
