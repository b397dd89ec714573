// Plain stand-in for the Facebook SDK: what every SDK result reports.
namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
	}
}
