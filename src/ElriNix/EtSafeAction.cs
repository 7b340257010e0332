/*
 * Five classes, for zero to four arguments, each wrap one private multicast event. AddListener and
 * RemoveListener chain and unchain handlers, and Fire calls the chain only when a handler is
 * attached. Fire's return value tells the caller whether anything ran, so firing with no listeners
 * returns false instead of failing on a null delegate.
 */
using System;
using UnityEngine;

namespace ElriNix
{
    public class EtSafeAction
    {
        #region Fields
        /// <summary>
        /// Null until the first handler is added and again after the last one is removed; Fire's
        /// null check depends on that.
        /// </summary>
        private event Action _action;
        #endregion

        #region Constructors
        public EtSafeAction()
        {
            
        }
        #endregion

        #region Methods

        public void AddListener(Action pAction)
        {
            // Adding the same handler twice puts it in the chain twice, so it runs twice per Fire.
            _action += pAction;
        }

        public void RemoveListener(Action pAction)
        {
            // Removes the last occurrence of the handler; removing one that was never added
            // changes nothing.
            _action -= pAction;
        }

        /// <summary>
        /// Call an action and returns true if the action has been called
        /// </summary>
        public bool Fire()
        {
            if (_action == null)
            {
                return false;
            }

            // Handlers run in the order they were added; if one throws, the rest are skipped and
            // the exception leaves Fire.
            _action();
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Same contract as the parameterless class, passing one argument to every handler.
    /// </summary>
    public class EtSafeAction<T>
    {
        #region Fields
        private event Action<T> _action;
        #endregion

        #region Constructors
        public EtSafeAction()
        {

        }
        #endregion

        #region Methods

        public void AddListener(Action<T> pAction)
        {
            _action += pAction;
        }

        public void RemoveListener(Action<T> pAction)
        {
            _action -= pAction;
        }

        /// <summary>
        /// Call an action and returns true if the action has been called
        /// </summary>
        public bool Fire(T pArg)
        {
            if (_action == null)
            {
                return false;
            }

            _action(pArg);
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Two-argument form of the same contract.
    /// </summary>
    public class EtSafeAction<T1, T2>
    {
        #region Fields
        private event Action<T1, T2> _action;
        #endregion

        #region Constructors
        public EtSafeAction()
        {

        }
        #endregion

        #region Methods

        public void AddListener(Action<T1, T2> pAction)
        {
            _action += pAction;
        }

        public void RemoveListener(Action<T1, T2> pAction)
        {
            _action -= pAction;
        }

        /// <summary>
        /// Call an action and returns true if the action has been called
        /// </summary>
        public bool Fire(T1 pArg1, T2 pArg2)
        {
            if (_action == null)
            {
                return false;
            }

            _action(pArg1, pArg2);
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Three-argument form; the listener and firing rules match the classes above.
    /// </summary>
    public class EtSafeAction<T1, T2, T3>
    {
        #region Fields
        private event Action<T1, T2, T3> _action;
        #endregion

        #region Constructors
        public EtSafeAction()
        {

        }
        #endregion

        #region Methods

        public void AddListener(Action<T1, T2, T3> pAction)
        {
            _action += pAction;
        }

        public void RemoveListener(Action<T1, T2, T3> pAction)
        {
            _action -= pAction;
        }

        /// <summary>
        /// Call an action and returns true if the action has been called
        /// </summary>
        public bool Fire(T1 pArg1, T2 pArg2, T3 pArg3)
        {
            if (_action == null)
            {
                return false;
            }

            _action(pArg1, pArg2, pArg3);
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Four-argument form of the same wrapper.
    /// </summary>
    public class EtSafeAction<T1, T2, T3, T4>
    {
        #region Fields
        private event Action<T1, T2, T3, T4> _action;
        #endregion

        #region Constructors
        public EtSafeAction()
        {

        }
        #endregion

        #region Methods

        public void AddListener(Action<T1, T2, T3, T4> pAction)
        {
            _action += pAction;
        }

        public void RemoveListener(Action<T1, T2, T3, T4> pAction)
        {
            _action -= pAction;
        }

        /// <summary>
        /// Call an action and returns true if the action has been called
        /// </summary>
        public bool Fire(T1 pArg1, T2 pArg2, T3 pArg3, T4 pArg4)
        {
            if (_action == null)
            {
                return false;
            }

            _action(pArg1, pArg2, pArg3, pArg4);
            // True comes back only after every handler has returned; an exception from any of them
            // leaves Fire instead.
            return true;
        }
        #endregion
    }
}
