/*
 * Serializes all access to one boiler: each public IBoilerController method takes the shared lock
 * and forwards to a protected Impl method that a protocol-specific subclass supplies. Subclasses
 * exchange messages through SendAndRecieve, which owns the retry loop, the buffer flushing and the
 * pause between commands. OpenImpl and CloseImpl manage the lifecycle of the DisposableSerialPort.
 * Failed opens, closes and the outcome of each exchange are recorded in the Connection property
 * through UpdateConnection. Because C# locks are reentrant on the same thread, Impl methods may
 * call SendAndRecieve, OpenImpl or CloseImpl while they already hold the lock.
 */
#region Using Directives

using System;
using System.Threading;
using System.IO.Ports;
using System.IO;
using Galdetor.Framework;
using Galdetor.Communication;

using Galdetor.Data;
using Galdetor.Model;
using Galdetor.Communication.Avanta;

#endregion

namespace Galdetor.Communication
{
    /// <summary>
    /// Represents the communication abstraction for an individual boiler type. Also representing an individual communications thread.
    /// </summary>
    public abstract class BoilerController : IBoilerController
    {
        #region Private constants

        /// <summary>
        /// Pause between two commands in milliseconds
        /// </summary>
        private const int SHORT_SLEEP_TIME = 12;

        /// <summary>
        /// Pause for receiving a message in milliseconds
        /// </summary>
        private const int LONG_SLEEP_TIME = 48;

        /// <summary>
        /// Maximum number of communication retries when errors occur
        /// </summary>
        private const int MAX_SENDANDRECEIVE_RETRIES = 3;

        #endregion

        #region Public properties

        /// <summary>
        /// Replaced rather than mutated: UpdateConnection assigns a new Connection instance when
        /// the state or the port changes, so a reader holding an old reference keeps a consistent
        /// snapshot.
        /// </summary>
        public Connection Connection
        {
            get;
            private set;
        }

        #endregion
        #region Protected variables

        protected IMessageFactory messageFactory;
        protected BoilerIdentifierBuilder boilerIdentifierBuilder;
        protected BoilerType currentBoilerType;
        /// <summary>
        /// Guards every public entry point, CloseImpl and SendAndRecieve, so only one thread at a
        /// time drives the port.
        /// </summary>
        protected object myLock = new object();

        /// <summary>
        /// Set by the creating code before Open is called. OpenImpl may replace it with a newly
        /// built instance, so read the field each time rather than caching the reference.
        /// </summary>
        private DisposableSerialPort serialPort;
        public DisposableSerialPort SerialPort
        {
            get { return this.serialPort; }
            set { serialPort = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BoilerController"/> class.
        /// </summary>
        /// <param name="messageFactory">The MessageFactory to be used.</param>
        /// <param name="boilerIdentifierBuilder">The BoilerIdentifierBuilder to be used.</param>
        public BoilerController(IMessageFactory messageFactory, BoilerIdentifierBuilder boilerIdentifierBuilder)
        {
            this.messageFactory = messageFactory;
            this.boilerIdentifierBuilder = boilerIdentifierBuilder;
            // Starts as NOT_CONNECTED with an empty port name, so the first UpdateConnection call
            // with a real port such as COM3 swaps in a new Connection.
            this.Connection = new Connection(string.Empty, ConnectionState.NOT_CONNECTED);
        }

        #endregion

        #region IBoilerController functions

        /// <summary>
        /// Every public method in this region follows the same pattern: take myLock, then delegate
        /// to the matching Impl method, so a close cannot interleave with an exchange that is in
        /// progress.
        /// </summary>
        public void Close()
        {
            lock (this.myLock)
            {
                CloseImpl();
            }
        }

        public bool Open()
        {
            lock (this.myLock)
            {
                return OpenImpl();
            }
        }

        public DataModel GetDataModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier)
        {
            lock (this.myLock)
            {
                return GetDataModelImpl(modelIdentifier, deviceIdentifier);
            }
        }

        public void SetDataModel(DataModel dataModel)
        {
            lock (this.myLock)
            {
                SetDataModelImpl(dataModel);
            }
        }

        public void SetUserLevel(UserLevel userLevel)
        {
            lock (this.myLock)
            {
                SetUserLevelImpl(userLevel);
            }
        }

        public void SetBoilerConnectionString(string boilerConnectionString)
        {
            lock (this.myLock)
            {
                SetBoilerConnectionStringImpl(boilerConnectionString);
            }
        }

        public IBoilerIdentifier GetBoilerIdentifier()
        {
            lock (this.myLock)
            {
                return GetBoilerIdentifierImpl();
            }
        }

        #endregion

        #region Protected functions

        /// <summary>
        /// These are reached only through the locked public wrappers, so implementations run with
        /// myLock held and may call SendAndRecieve without locking again.
        /// </summary>
        protected abstract DataModel GetDataModelImpl(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier);
        protected abstract IBoilerIdentifier GetBoilerIdentifierImpl();
        protected abstract bool CheckMessageImpl(Message questionMessage, Message answerMessage);
        protected abstract void SetDataModelImpl(DataModel dataModel);

        /// <summary>
        /// Default acknowledgement check. A null response raises CommunicationException;
        /// SendAndRecieve returns null after exhausting its retries or when the port cannot be
        /// opened. A response not flagged as acknowledged raises it too. Overrides may add
        /// protocol-specific checks.
        /// </summary>
        protected virtual void ValidateResponse(Message requestMessage, Message responseMessage)
        {
            if (responseMessage == null)
            {
                throw new CommunicationException("Response message is null.");
            }
            if (!responseMessage.IsAcknowledged())
            {
                throw new CommunicationException("The response message is not an ACK-message.");
            }
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Validation has two stages. The message factory's generic check must pass first, and only
        /// then is the subclass asked whether the answer fits the question. If the first stage
        /// fails, the method returns false without calling CheckMessageImpl.
        /// </summary>
        private bool CheckMessage(Message questionMessage, Message answerMessage)
        {
            bool returnValue = false;
            if (messageFactory.CheckMessage(answerMessage))
            {
                returnValue = CheckMessageImpl(questionMessage, answerMessage);
            }
            return returnValue;
        }

        #endregion

        #region Protected functions

        /// <remarks>Note: DONT! forget to call this method!! in your inherited class-implementation of the OpenImpl()!</remarks>
        protected virtual bool OpenImpl()
        {
            bool returnValue = false;

            // Closing first means an override that calls this base method always starts from a
            // fresh port, even when the old one was still open.
            CloseImpl();
            
            if (this.serialPort != null)
            {
                // also recreate the port if it has been disposed earlier
                if (!this.serialPort.IsOpen || this.serialPort.IsDisposed)
                {
                    try
                    {
                        // A new DisposableSerialPort is constructed from the previous one rather
                        // than reopened, because CloseImpl has just called Dispose on the previous
                        // instance.
                        this.serialPort = new DisposableSerialPort(this.serialPort);
                        this.serialPort.Open();
                    }
                    catch (UnauthorizedAccessException exception)
                    {
                        // The three expected open failures are logged and mark the connection
                        // FAILED instead of propagating. The caller learns of the failure only
                        // through the false return and the Connection state.
                        ApplicationExpert.Instance.Logger.Error(exception.Message);
                        UpdateConnection(ConnectionState.FAILED, this.serialPort.PortName);
                    }
                    catch (IOException exception)
                    {
                        ApplicationExpert.Instance.Logger.Error(exception.Message);
                        UpdateConnection(ConnectionState.FAILED, this.serialPort.PortName);
                    }
                    catch (ArgumentException exception)
                    {
                        ApplicationExpert.Instance.Logger.Error(exception.Message);
                        UpdateConnection(ConnectionState.FAILED, this.serialPort.PortName);
                    }
                }
            }
            // Success is judged by the port's actual open state, so a null port or a failed open
            // yields false. No CONNECTED state is set here; that happens only after an answered
            // exchange in SendAndRecieve.
            if (this.serialPort != null && this.serialPort.IsOpen)
            {
                returnValue = true;
            }
            return returnValue;
        }

        /// <remarks>Note: DONT! forget to call this method!! in your inherited class-implementation of the CloseImpl()!</remarks>
        protected virtual void CloseImpl()
        {
            lock (this.myLock)
            {
                if (this.serialPort != null && !this.serialPort.IsDisposed)
                {
                    // An IOException while disposing is swallowed silently and other exceptions
                    // are logged. In every case the connection is still marked NOT_CONNECTED
                    // afterwards.
                    try
                    {
                        // dispose port when communication thread has been aborted 
                        // so the next BoilerController has the port available
                        this.serialPort.Dispose();
                    }
                    catch (IOException) { }
                    catch (Exception ex)
                    {
                        ApplicationExpert.Instance.Logger.Error("Failed to close DisposableSerialPort", ex);
                    }
                    UpdateConnection(ConnectionState.NOT_CONNECTED, this.serialPort.PortName);
                }
            }
        }

        protected void UpdateConnection(ConnectionState connectionState, string portName)
        {
            // Replaces Connection only on a real change: a different state, a null stored port
            // name or a different port name. For example, repeated CONNECTED results on COM3 keep
            // the same instance, while a NOT_CONNECTED result on COM3 swaps in a new one.
            if (!this.Connection.State.Equals(connectionState)|| this.Connection.PortName == null || !this.Connection.PortName.Equals(portName))
            {
                this.Connection = new Connection(portName, connectionState);
            }
        }

        #endregion


        #region Virtual functions which need no implementation

        /// <summary>
        /// Optional hooks; protocols without user levels or connection strings inherit these
        /// no-ops.
        /// </summary>
        protected virtual void SetUserLevelImpl(UserLevel userLevel)
        {
        }

        protected virtual void SetBoilerConnectionStringImpl(string boilerConnectionString)
        {
        }

        #endregion

        #region Sending/receiving communication

        protected Message SendAndRecieve(Sender sender, Receiver receiver)
        {
            lock (this.myLock)
            {
                Message answerMessage = null;
                // If the port is closed, one reopen is attempted. If that fails, the method
                // returns null at once and skips the retries and the pause; OpenImpl or CloseImpl
                // has already recorded the connection state.
                if (!(this.serialPort.IsOpen) && !OpenImpl())
                {
                    return null;
                }
                // Up to three attempts, stopping at the first non-null answer, so a reply on the
                // second attempt means a third request is never sent.
                for (int i = 0; i < MAX_SENDANDRECEIVE_RETRIES; i++)
                {
                    bool tryToReceive = true;
                    // Flush the buffers
                    this.serialPort.DiscardInBuffer();
                    this.serialPort.DiscardOutBuffer();
                    // Send the message
                    try
                    {
                        sender.Send(this.serialPort);
                    }
                    catch
                    {
                        tryToReceive = false;
                    }

                    if (tryToReceive)
                    {
                        answerMessage = receiver.Receive(this.serialPort, sender.Message);
                        if (answerMessage != null)
                        {
                            break;
                        }
                    }
                }
                // The outcome of the whole exchange sets the connection state: no answer after all
                // attempts gives NOT_CONNECTED, and any answer gives CONNECTED, even if its
                // content is later rejected.
                if (answerMessage == null)
                {
                    UpdateConnection(ConnectionState.NOT_CONNECTED, this.serialPort.PortName);
                }
                else
                {
                    UpdateConnection(ConnectionState.CONNECTED, this.serialPort.PortName);
                }
                // Holds a 12 ms gap before the lock is released, so back-to-back commands from any
                // thread are spaced out.
                Thread.Sleep(SHORT_SLEEP_TIME);
                return answerMessage;
            }
        }

        #endregion
    }
}
