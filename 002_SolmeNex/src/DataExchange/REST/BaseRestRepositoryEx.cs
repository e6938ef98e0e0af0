using System.Windows;

namespace SolmeNex.DataExchange.REST
{
	/// <summary>
	///	This class is for derive from BaseRestRepository and its subclasses showing appserver message or not on the REST API calling
	/// </summary>
	/// <remarks>This class will be used by sub-class instead of BaseRestRepository</remarks>
	public class BaseRestRepositoryEx : BaseRestRepository
	{
		/// <summary>
		///     Constructor
		/// </summary>
		/// <param name="owner">
		///     Sets View for already visualized POCO object, default = null
		/// </param>
		public BaseRestRepositoryEx(DependencyObject owner = null)
			: base(owner)
		{
			// Every instance of this class, and of any class derived from it, shows app server
			// messages on REST calls unless a subclass turns this off afterwards.
			this.ShowAppServerMessage = true;
		}
	}
}
