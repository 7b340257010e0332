/*
 * Holds a collection of option definitions and a Scan method taking any object.
 */
using System.Collections.Generic;
using SRDebugger.Internal;
using SRF.Service;

namespace SRDebugger.Services
{
	public interface IOptionsService
	{
	    ICollection<OptionDefinition> Options { get; }

		void Scan(object obj);
	}
}
