/*
 * Wraps an optional four-argument delegate so callers can invoke it without a null check. Invoke
 * returns the default value while no delegate is set and the delegate's result otherwise. SetFunc
 * can swap or clear the delegate later, but the default is fixed at construction.
 */
using System;
namespace ElriNix
{
	public class EtSafeFunc<T1, T2, T3, T4, TResult>
	{
		private Func<T1, T2, T3, T4, TResult> _func;
		private TResult _defaultValue = default(TResult);
		public EtSafeFunc(TResult pDefaultValue, Func<T1, T2, T3, T4, TResult> pFunc)
		{
			this._defaultValue = pDefaultValue;
			this._func = pFunc;
		}
		public EtSafeFunc(TResult pDefaultValue) : this(pDefaultValue, null)
		{
		}
		public EtSafeFunc(Func<T1, T2, T3, T4, TResult> pFunc) : this(default(TResult), pFunc)
		{
		}
		public EtSafeFunc() : this(default(TResult), null)
		{
		}
		public void SetFunc(Func<T1, T2, T3, T4, TResult> pFunc)
		{
			this._func = pFunc;
		}
		public TResult Invoke(T1 pArg1, T2 pArg2, T3 pArg3, T4 pArg4)
		{
			if (this._func == null)
			{
				return this._defaultValue;
			}
			// Only a missing delegate is covered; exceptions thrown by the delegate are not
			// caught.
			return this._func(pArg1, pArg2, pArg3, pArg4);
		}
	}
}
