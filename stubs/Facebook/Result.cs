// Plain stand-in for the Facebook SDK: the result handed to a login or Graph callback.
namespace Facebook.Unity
{
	internal class Result : ILoginResult, IGraphResult
	{
		public string Error { get; private set; }
		public string RawResult { get; private set; }

		public Result(string error)
		{
			Error = error;
		}
	}
}
