/*
 * Three classes, for zero to two arguments, each hold an optional Func and a fallback value.
 * Invoke calls the Func when one is set and otherwise returns the fallback. Every constructor
 * chains to the two-argument form, filling gaps with default(TResult) and null. SetFunc can swap
 * or clear the function later, while the fallback is fixed at construction.
 */
using System;
using UnityEngine;

namespace ElriNix
{
    public class EtSafeFunc<TResult>
    {
        #region Fields
        private Func<TResult> _func;
        private TResult _defaultValue = default(TResult);
        #endregion

        #region Constructors
        public EtSafeFunc(TResult pDefaultValue, Func<TResult> pFunc)
        {
            _defaultValue = pDefaultValue;
            _func = pFunc;
        }

        /// <summary>
        /// Example: new EtSafeFunc&lt;int&gt;(5) makes Invoke return 5 until SetFunc supplies a
        /// function.
        /// </summary>
        public EtSafeFunc(TResult pDefaultValue) : this(pDefaultValue, null)
        {

        }

        /// <summary>
        /// The fallback becomes default(TResult), so a bool version returns false if the function
        /// is later cleared.
        /// </summary>
        public EtSafeFunc(Func<TResult> pFunc) : this(default(TResult), pFunc)
        {

        }

        public EtSafeFunc() : this(default(TResult), null)
        {

        }
        #endregion

        #region Methods
        public void SetFunc(Func<TResult> pFunc)
        {
            // Passing null sends later Invoke calls back to the fallback.
            _func = pFunc;
        }

        /// <summary>
        /// Invoke a func, if the func is empty, return the default value
        /// </summary>
        public TResult Invoke()
        {
            if (_func == null)
            {
                return _defaultValue;
            }

            // The fallback covers only a missing function; an exception thrown by the function
            // propagates to the caller.
            return _func();
        }
        #endregion
    }

    /// <summary>
    /// One-argument form; the argument is ignored whenever the fallback is returned.
    /// </summary>
    public class EtSafeFunc<T, TResult>
    {
        #region Fields
        private Func<T, TResult> _func;
        private TResult _defaultValue = default(TResult);
        #endregion

        #region Constructors
        public EtSafeFunc(TResult pDefaultValue, Func<T, TResult> pFunc)
        {
            _defaultValue = pDefaultValue;
            _func = pFunc;
        }

        public EtSafeFunc(TResult pDefaultValue) : this(pDefaultValue, null)
        {

        }

        public EtSafeFunc(Func<T, TResult> pFunc) : this(default(TResult), pFunc)
        {

        }

        public EtSafeFunc() : this(default(TResult), null)
        {

        }
        #endregion

        #region Methods
        public void SetFunc(Func<T, TResult> pFunc)
        {
            _func = pFunc;
        }

        /// <summary>
        /// Invoke a func, if the func is empty, return the default value
        /// </summary>
        public TResult Invoke(T pArg)
        {
            if (_func == null)
            {
                return _defaultValue;
            }

            return _func(pArg);
        }
        #endregion
    }

    /// <summary>
    /// Two-argument form with the same fallback rule.
    /// </summary>
    public class EtSafeFunc<T1, T2, TResult>
    {
        #region Fields
        private Func<T1, T2, TResult> _func;
        private TResult _defaultValue = default(TResult);
        #endregion

        #region Constructors
        public EtSafeFunc(TResult pDefaultValue, Func<T1, T2, TResult> pFunc)
        {
            _defaultValue = pDefaultValue;
            _func = pFunc;
        }

        public EtSafeFunc(TResult pDefaultValue) : this(pDefaultValue, null)
        {

        }

        public EtSafeFunc(Func<T1, T2, TResult> pFunc) : this(default(TResult), pFunc)
        {

        }

        public EtSafeFunc() : this(default(TResult), null)
        {

        }
        #endregion

        #region Methods
        public void SetFunc(Func<T1, T2, TResult> pFunc)
        {
            _func = pFunc;
        }

        /// <summary>
        /// Invoke a func, if the func is empty, return the default value
        /// </summary>
        public TResult Invoke(T1 pArg1, T2 pArg2)
        {
            if (_func == null)
            {
                return _defaultValue;
            }

            // With a combined delegate, only the last function's result is returned.
            return _func(pArg1, pArg2);
        }
        #endregion
    }
}
