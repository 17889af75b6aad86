/**
 *  
 *  \file       CState.cs
 *  \brief      One state of a state machine diagram.
 *  \details    Holds the state's entry, do and exit functions and the transitions that leave it.
 */

using System.Collections.Generic;

namespace StateEngineCrank
{
    /// <summary>
    /// A state read from a diagram. Its constant carries its machine's constant, so it is built
    /// with the machine it belongs to.
    /// </summary>
    internal class CState : CLabel
    {
        private List<CLabel> mEntry;
        private List<CLabel> mExec;
        private List<CLabel> mExit;
        private CStateMachine mStateMachine;
        private List<CTransition> mTransitions;

        public CState(string name, CStateMachine state_machine)
            : base(name)
        {
            mEntry = new List<CLabel>();
            mExec = new List<CLabel>();
            mExit = new List<CLabel>();
            mStateMachine = state_machine;
            mTransitions = new List<CTransition>();
        }

        /// <summary>
        /// The entry functions, in diagram order.
        /// </summary>
        public List<CLabel> Entry
        {
            get { return mEntry; }
        }

        /// <summary>
        /// The do functions, in diagram order.
        /// </summary>
        public List<CLabel> Exec
        {
            get { return mExec; }
        }

        /// <summary>
        /// The exit functions, in diagram order.
        /// </summary>
        public List<CLabel> Exit
        {
            get { return mExit; }
        }

        /// <summary>
        /// The transitions that leave this state, in diagram order.
        /// </summary>
        public List<CTransition> Transitions
        {
            get { return mTransitions; }
        }

        /// <summary>
        /// Example: state "Closed" of machine "Door Lock" becomes "STATE_DOOR_LOCK_CLOSED".
        /// </summary>
        public override string TextConstant
        {
            get { return "STATE_" + mStateMachine.TextConstant + "_" + base.TextConstant; }
        }
    }
}
