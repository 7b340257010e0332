using System;
using System.Collections.Generic;

namespace SoltaVex.Services.ABTests{
	/** ArgContainer class for A/B tests asset loading.
	 * Contain url and timeout fields for remote asset.
	 */
	public struct ABTestArgs : IEqualityComparer<ABTestArgs> 
	{
		//separator
		public const string SEPARATOR = "||";

		//url to file 
		public readonly String _url;
		//actual date as Unix timestamp + interval to update asset
		public readonly Int64 _timeout;
		
		/// <summary>
		/// endtime is a Unix timestamp; only the url counts for equality.
		/// </summary>
		public ABTestArgs( String URL,Int64 endtime)
		{
			_url = URL;
			_timeout =  endtime;		
		}
		public static String Serialized(ABTestArgs args){
			// Example: url "a" and timeout 5 serialize to "a||5".
			return args._url + SEPARATOR + args._timeout;
		}
		
		public static ABTestArgs Deserialized(String line){
			// A url containing the separator splits wrongly, and a line without it throws on
			// split[1].
			String[] split = line.Split(new String[]{SEPARATOR }, StringSplitOptions.None);
			Int64 timeout = 0;
			// An unparsable timeout leaves 0.
			Int64.TryParse(split[1], out timeout);
			return new ABTestArgs(split[0],timeout);
		}

		//Equality Comparer methods
		public bool Equals(ABTestArgs a, ABTestArgs b){
			// Equality and hashing use only the url, so entries differing only in timeout count as
			// equal.
			return (a._url == b._url);
		}
		public int GetHashCode(ABTestArgs a){
			return a._url.GetHashCode ();
		}
		public override int GetHashCode ()
		{
			return GetHashCode(this);
		}
		public override string ToString ()
		{
			return string.Format ("[ABTestArgs: url={0}, timeout={1}]", _url, _timeout);
		}

	}
}
