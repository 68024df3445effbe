/*
 * Exception that API throws when an environment or game type cannot be turned into a URL.
 */
using System;
using UnityEngine;

namespace GameMetricsApi  
{
	public class APIException : Exception
	{
		public APIException()
		{}

		public APIException(string message): base(message)
		{}

		public APIException(string message, System.Exception innerException): base(message, innerException)
		{}
	}
}
