/*
 * Holds an immutable snapshot of a boiler connection, pairing a ConnectionState with the port name
 * it applies to; owners replace the instance instead of changing it.
 */
using System;
using Galdetor.Framework;
using Galdetor.Data;
using System.IO.Ports;

namespace Galdetor.Communication
{
    /// <summary>
    /// Encapsulates the state of the connection with the boiler.
    /// Consists of a <see cref="ConnectionState"/> enumerator and a port name.
    /// </summary>
    public class Connection : ICloneable
    {
        #region private variables

        private ConnectionState state;
        private string portName;

        public string PortName
        {
            get { return portName; }
        }

        public ConnectionState State
        {
            get { return state; }
        }

        #endregion

        #region constructor

        public Connection(string portName, ConnectionState connectionState)
        {
            this.portName = portName;
            this.state = connectionState;
        }

        #endregion

        #region public functions

        /// <summary>
        /// Value equality: the same reference, or another Connection with an equal state and an
        /// equal port name, where two null port names count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
            {
                return true;
            }
            else
            {
                Connection test = obj as Connection;
                if (test != null)
                {
                    if (test.State.Equals(this.State))
                    {
                        if (test.PortName == this.portName)
                        {
                            return true;
                        }
                        else if (test.PortName != null && test.PortName.Equals(this.portName))
                        {
                            return true;
                        }
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// A null stored port name counts as different from any argument, including null; otherwise
        /// string equality decides.
        /// </summary>
        public bool DifferentPort(string portName)
        {
            if (this.portName == null)
            {
                return true;
            }

            return !this.portName.Equals(portName);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Produces a separate instance equal to this one; since nothing can be changed after
        /// construction, the two never diverge.
        /// </summary>
        public object Clone()
        {
            return new Connection(this.portName, this.state);
        }

        #endregion
    }
}
