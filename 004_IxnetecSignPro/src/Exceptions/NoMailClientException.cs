using System;

namespace Ixnetec.SignPro.Exceptions
{
	/// <summary>
	/// Only a parameterless constructor, so the default Exception message applies.
	/// </summary>
	public class NoMailClientException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NoMailClientException"/> class
		/// </summary>
		public NoMailClientException()
		{
		}
	}
}
