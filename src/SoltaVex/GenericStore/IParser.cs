using System.Collections.Generic;

namespace SoltaVex.GenericStore
{
	/// <summary>
	/// Turns a GSObject graph into plain dictionaries for a text format and back.
	/// </summary>
	public interface IParser
	{
		GSObject RootDeserialize<T>(T data);
		Dictionary<string, object> RootSerialize(GSObject gsObject);
	}
}
