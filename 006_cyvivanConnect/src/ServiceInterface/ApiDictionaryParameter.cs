using System.Collections.Generic;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Parameters of a dynamic query that takes one value, bound as @id (:id on Oracle).
	/// </summary>
	public class ApiDictionaryParameter<T> : Dictionary<string, object>
	{
		public const string KEY = "id";

		public ApiDictionaryParameter(T id)
		{
			this[KEY] = id;
		}
	}
}
