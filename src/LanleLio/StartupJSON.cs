namespace LanleLio
{
	/// <summary>
	/// Represents the startup JSON data.
	/// </summary>
	public class StartupJSON
	{
		/// <summary>
		/// Represents a version 1 JSON object.
		/// </summary>
		public string JsonV1 = "";
	}
}
