namespace ZalbeRio.NewsGatorAPI
{
	/// <summary>
	/// Summary description for ngParser.
	/// </summary>
	public class ngParser
	{
		#region Constructors
	
		/// <summary>
		/// Holds no state; construction has no side effects.
		/// </summary>
		public ngParser()
		{
   
		}
		#endregion
	}
}
