/*
 * Three-argument form of the same wrapper: Invoke returns the fallback value chosen at
 * construction while the delegate is null, otherwise the delegate's own result. SetFunc replaces
 * the delegate at any time, and passing null brings back the fallback.
 */
using System;
namespace ElriNix
{
	public class EtSafeFunc<T1, T2, T3, TResult>
	{
		private Func<T1, T2, T3, TResult> _func;
		private TResult _defaultValue = default(TResult);
		public EtSafeFunc(TResult pDefaultValue, Func<T1, T2, T3, TResult> pFunc)
		{
			this._defaultValue = pDefaultValue;
			this._func = pFunc;
		}
		public EtSafeFunc(TResult pDefaultValue) : this(pDefaultValue, null)
		{
		}
		public EtSafeFunc(Func<T1, T2, T3, TResult> pFunc) : this(default(TResult), pFunc)
		{
		}
		public EtSafeFunc() : this(default(TResult), null)
		{
		}
		public void SetFunc(Func<T1, T2, T3, TResult> pFunc)
		{
			this._func = pFunc;
		}
		public TResult Invoke(T1 pArg1, T2 pArg2, T3 pArg3)
		{
			if (this._func == null)
			{
				return this._defaultValue;
			}
			return this._func(pArg1, pArg2, pArg3);
		}
	}
}
