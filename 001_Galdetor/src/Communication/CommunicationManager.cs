/*
 * Chooses, creates and swaps the single active boiler controller, and probes connections to find
 * out which boiler is attached. TestBoilerConnectionString picks candidate controller types from
 * the form of the connection string. It creates each candidate through CreateBoilerController,
 * which builds and configures a serial port when the string names one, and asks it for a boiler
 * identifier. SetBoilerController maps an identifier's protocol number and boiler code to a
 * concrete controller type. ChangeBoilerController is the one place that closes the old controller
 * and opens the new one. Gateway controllers are reused when the same gateway connection string is
 * requested again.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Diagnostics;

using Galdetor.Framework;
using Galdetor.Model;
using Galdetor.Data;

using Galdetor.Communication.Avanta;
using NLog;
using System.Windows;
using Galdetor.Service;
using Galdetor.Communication.Gateway;
using Galdetor.Communication.CANopen;

#endregion

namespace Galdetor.Communication
{
    /// <summary>
    /// Manages all the boiler communication.
    /// </summary>
    public class CommunicationManager
    {
        #region Public properties (and associated private backing fields)

        /// <summary>
        /// The active controller, null until SetBoilerController or a successful gateway probe
        /// assigns one; only ChangeBoilerController changes it.
        /// </summary>
        private BoilerController boilerController;

        /// <summary>
        /// Gets the boiler communications channel.
        /// </summary>
        /// <value>The boiler channel.</value>
        public IBoilerController BoilerController
        {
            get { return this.boilerController; }
        }

        /// <summary>
        /// Gets the current port name.
        /// </summary>
        /// <value>The name of the current port.</value>
        public string CurrentPortName
        {
            // Set in SetBoilerController before the controller is built, and after a successful
            // gateway probe. UseExistingBoilerController compares against it to decide whether to
            // reuse the active controller.
            get; private set;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The controller created by the latest probe, kept so DisposeBoilerController can dispose
        /// it if it is a gateway controller. After a successful gateway probe it is the same
        /// instance as boilerController.
        /// </summary>
        private BoilerController testBoilerController;
        private BoilerIdentifierBuilder boilerIdentifierBuilder;
        private PropertyService propertyService;

        public CommunicationManager(BoilerIdentifierBuilder boilerIdentifierBuilder, PropertyService propertyService)
        {
            this.boilerIdentifierBuilder = boilerIdentifierBuilder;
            this.propertyService = propertyService;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Static discovery; no controller is created, opened or changed here.
        /// </summary>
        public List<string> GTWDiscoverConnections()
        {
            return GatewayBoilerController.DiscoverConnections();
        }

        /// <summary>
        /// Gateway controllers, both the probe one and the active one, are disposed explicitly.
        /// Then ChangeBoilerController(null) closes and clears the active controller; other
        /// controller types are only closed.
        /// </summary>
        public void DisposeBoilerController()
        {
            ApplicationExpert.Instance.Logger.Debug("DisposeBoilerController()");
            if (this.testBoilerController != null && this.testBoilerController is GatewayBoilerController)
            {
                ((GatewayBoilerController)this.testBoilerController).Dispose();
            }
            if (this.boilerController != null && this.boilerController is GatewayBoilerController)
            {
                ((GatewayBoilerController)this.boilerController).Dispose();
            }
            ChangeBoilerController(null);
        }

        /// <summary>
        /// Sets the boiler controller.
        /// </summary>
        /// <param name="boilerIdentifier">The current boilertype.</param>
        /// <param name="boilerConnectionString">The port to use for communication.</param>
        public void SetBoilerController(IBoilerIdentifier boilerIdentifier, string boilerConnectionString)
        {
            // A null identifier leaves the current controller untouched.
            if (boilerIdentifier != null)
            {
                // Asking for the gateway already in use keeps that controller and its open
                // connection instead of rebuilding it.
                if (UseExistingBoilerController(boilerConnectionString))
                {
                    ApplicationExpert.Instance.Logger.Debug("A gateway boilercontroller is already set! Let's use it.");
                    return;
                }
                this.DisposeBoilerController();

                ApplicationExpert.Instance.Logger.Debug("Current portname is: " + boilerConnectionString);
                this.CurrentPortName = boilerConnectionString;
                BoilerController newBoilerController = null;
                // A gateway connection string takes precedence over the protocol number. Otherwise
                // ProtocolNumber selects the family, and within protocol 3 the BoilerCode picks a
                // subtype. For example, code 44 or 50 gives Gas310BoilerController, 27 gives
                // Gas210BoilerController, and any other code gives the generic
                // MCBABoilerController.
                if (CommunicationUtils.IsPortGateway(boilerConnectionString))
                {
                    newBoilerController = CreateBoilerController(typeof(GatewayBoilerController), boilerConnectionString);
                }
                else if (boilerIdentifier.BoilerType.ProtocolNumber == 3)
                {
                    if (boilerIdentifier.BoilerType.BoilerCode == 44 || boilerIdentifier.BoilerType.BoilerCode == 50)
                    {
                        newBoilerController = CreateBoilerController(typeof(Galdetor.Communication.MCBA.Gas310BoilerController), boilerConnectionString);
                    }
                    else if (boilerIdentifier.BoilerType.BoilerCode == 27)
                    {
                        newBoilerController = CreateBoilerController(typeof(Galdetor.Communication.MCBA.Gas210BoilerController), boilerConnectionString);
                    }
                    else
                    {
                        newBoilerController = CreateBoilerController(typeof(Galdetor.Communication.MCBA.MCBABoilerController), boilerConnectionString);
                    }
                }
                else if (boilerIdentifier.BoilerType.ProtocolNumber == 4)
                {
                    newBoilerController = CreateBoilerController(typeof(Galdetor.Communication.SiemensBSB.SiemensBSBBoilerController), boilerConnectionString);
                }
                else if (boilerIdentifier.BoilerType.ProtocolNumber == 2)
                {
                    newBoilerController = CreateBoilerController(typeof(AvantaBoilerController), boilerConnectionString);
                }
                else if (boilerIdentifier.BoilerType.ProtocolNumber == 1)
                {
                    newBoilerController = CreateBoilerController(typeof(Galdetor.Communication.Zalsarel.ZalsarelBoilerController), boilerConnectionString);
                }
                else if (boilerIdentifier.BoilerType.ProtocolNumber == 5)
                {
                    newBoilerController = CreateBoilerController(typeof(Galdetor.Communication.Ralvinia.RalviniaBoilerController), boilerConnectionString);
                }
                else if (boilerIdentifier.BoilerType.ProtocolNumber == 6)
                {
                    newBoilerController = CreateBoilerController(typeof(CANopenBoilerController), boilerConnectionString);
                }
                // A protocol number with no branch leaves newBoilerController null, so no
                // controller remains active after this call.
                this.ChangeBoilerController(newBoilerController);
            }
        }

        /// <summary>
        /// Tests whether there is a qualifying appliance on the given connection. Useful for detecting boiler type etc.
        /// </summary>
        /// <param name="boilerConnectionString">Name of the port or connection.</param>
        public IBoilerIdentifier TestBoilerConnectionString(string boilerConnectionString, bool force = false)
        {
            IBoilerIdentifier identifier = null;

            // With force set, even a matching gateway controller is probed again instead of being
            // queried in place.
            if (UseExistingBoilerController(boilerConnectionString) && !force)
            {
                ApplicationExpert.Instance.Logger.Debug("Test() - Testing on existing (gateway)boilercontroller!");
                identifier = this.boilerController.GetBoilerIdentifier();
            }
            else
            {
                Type[] possibleBoilerControllers = null;

                // The active controller is closed so its port is released during probing; it is
                // reopened at the end of the method.
                if (this.boilerController != null)
                {
                    ApplicationExpert.Instance.Logger.Debug("Test() - Boilercontroller was set. Closing it.");
                    this.boilerController.Close();
                }

                // Candidates depend on the connection string. A serial port may host any of four
                // serial protocols, tried in the listed order. The literal OCI700/LPB string,
                // CANopen ports and gateway strings each have exactly one candidate. Anything else
                // raises CommunicationException before any probing.
                if (CommunicationUtils.IsPortSerial(boilerConnectionString))
                {
                    possibleBoilerControllers = new Type[] {
                        typeof(Galdetor.Communication.MCBA.MCBABoilerController),
                        typeof(Galdetor.Communication.Avanta.AvantaBoilerController),
                        typeof(Galdetor.Communication.Zalsarel.ZalsarelBoilerController),
                        typeof(Galdetor.Communication.Ralvinia.RalviniaBoilerController)
                    };
                }
                else if (boilerConnectionString == "OCI700/LPB")
                {
                    possibleBoilerControllers = new Type[] { typeof(SiemensBSB.SiemensBSBBoilerController) };
                }
                else if (CANopen.CANopenProtocol.IsCANopenPort(boilerConnectionString))
                {
                    possibleBoilerControllers = new Type[] { typeof(CANopenBoilerController) };
                }
                else if (CommunicationUtils.IsPortGateway(boilerConnectionString))
                {
                    possibleBoilerControllers = new Type[] { typeof(GatewayBoilerController) };
                }
                else
                {
                    throw new CommunicationException(string.Format("Invalid port name: {0}", boilerConnectionString));
                }

                // The first candidate that returns an identifier wins and later ones are not
                // tried. If none answers, the method returns null.
                foreach (Type boilerControllerClass in possibleBoilerControllers)
                {
                    ApplicationExpert.Instance.Logger.Debug("Test() - Testing on: " + boilerControllerClass.Name);
                    this.testBoilerController = CreateBoilerController(boilerControllerClass, boilerConnectionString);
                    identifier = TestBoilerController(this.testBoilerController);
                    if (identifier != null)
                    {
                        ApplicationExpert.Instance.Logger.Debug("Test() - Received boileridentifier!");
                        // Only a gateway winner becomes the active controller. Other winners have
                        // already been closed by TestBoilerController and are not kept.
                        if (this.testBoilerController is GatewayBoilerController)
                        {
                            ApplicationExpert.Instance.Logger.Debug("Test() - Storing Gateway boilercontroller!");
                            ChangeBoilerController(this.testBoilerController);
                            CurrentPortName = boilerConnectionString;
                        }
                        break;
                    }
                }
            }

            // Reopens whichever controller is active now: either the one closed before probing or
            // the newly stored gateway controller.
            if (this.boilerController != null)
            {
                this.boilerController.Open();
            }
            return identifier;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Overrides the 4800 baud default from CreateSerialPort using BaudRateMapping; for
        /// example, AvantaBoilerController gets 9600. A type in BoilerControllerMapping but not in
        /// BaudRateMapping, such as CANopenBoilerController or SiemensBSBBoilerController, is
        /// rejected as non-serial. A type in neither map, such as GatewayBoilerController, is
        /// rejected as unrecognized. A null port is ignored.
        /// </summary>
        private void SetBaudRate(Type boilerControllerClass, DisposableSerialPort serialPort)
        {
            if (serialPort != null)
            {
                if (BaudRateMapping.ContainsKey(boilerControllerClass))
                {
                    serialPort.BaudRate = BaudRateMapping[boilerControllerClass];
                }
                else if (BoilerControllerMapping.ContainsKey(boilerControllerClass))
                {
                    throw new ArgumentException(string.Format("Cannot set BaudRate for this BoilerController because it does not use SerialPorts: {0}", boilerControllerClass));
                }
                else
                {
                    throw new ArgumentException(string.Format("Cannot set BaudRate for this BoilerController because it was not recognized: {0}", boilerControllerClass));
                }
            }
        }

        /// <summary>
        /// A serial port is built only for serial connection strings, so a serial-protocol
        /// controller created for any other string gets a null SerialPort. SiemensBSB always uses
        /// the fixed OCI700/LPB connection, CANopen receives no connection, and the gateway
        /// controller receives the connection string itself. Any other type raises
        /// ArgumentException.
        /// </summary>
        private BoilerController CreateBoilerController(Type boilerControllerClass, string boilerConnectionString)
        {
            DisposableSerialPort serialPort = null;
            if (CommunicationUtils.IsPortSerial(boilerConnectionString))
            {
                serialPort = CreateSerialPort(boilerControllerClass, boilerConnectionString);
            }

            if (boilerControllerClass == typeof(AvantaBoilerController))
            {
                return new Galdetor.Communication.Avanta.AvantaBoilerController(boilerIdentifierBuilder) { SerialPort = serialPort };
            }
            else if (boilerControllerClass == typeof(Galdetor.Communication.Ralvinia.RalviniaBoilerController))
            {
                return new Galdetor.Communication.Ralvinia.RalviniaBoilerController(boilerIdentifierBuilder) { SerialPort = serialPort };
            }
            else if (boilerControllerClass == typeof(Galdetor.Communication.Zalsarel.ZalsarelBoilerController))
            {
                return new Galdetor.Communication.Zalsarel.ZalsarelBoilerController(boilerIdentifierBuilder) { SerialPort = serialPort };
            }
            else if (boilerControllerClass == typeof(Galdetor.Communication.MCBA.Gas310BoilerController))
            {
                return new Galdetor.Communication.MCBA.Gas310BoilerController(boilerIdentifierBuilder) { SerialPort = serialPort };
            }
            else if (boilerControllerClass == typeof(Galdetor.Communication.MCBA.Gas210BoilerController))
            {
                return new Galdetor.Communication.MCBA.Gas210BoilerController(boilerIdentifierBuilder) { SerialPort = serialPort };
            }            
            else if (boilerControllerClass == typeof(Galdetor.Communication.MCBA.MCBABoilerController))
            {
                return new Galdetor.Communication.MCBA.MCBABoilerController(boilerIdentifierBuilder) { SerialPort = serialPort };
            }
            else if (boilerControllerClass == typeof(Galdetor.Communication.SiemensBSB.SiemensBSBBoilerController))
            {
                return new Galdetor.Communication.SiemensBSB.SiemensBSBBoilerController(boilerIdentifierBuilder, "OCI700/LPB");
            }
            else if (boilerControllerClass == typeof(CANopenBoilerController))
            {
                return new CANopenBoilerController(boilerIdentifierBuilder);
            }
            else if (boilerControllerClass == typeof(GatewayBoilerController))
            {                
                return new GatewayBoilerController(boilerIdentifierBuilder, boilerConnectionString);
            }

            throw new ArgumentException(string.Format("Invalid type of BoilerController: {0}", boilerControllerClass));
        }

        private DisposableSerialPort CreateSerialPort(Type boilerControllerClass, string portName)
        {
            // Line settings shared by every serial protocol: 8 data bits, no parity, one stop bit,
            // no handshake, RTS and DTR raised, and 300 ms read and write timeouts. Only the baud
            // rate varies, and SetBaudRate sets it last.
            DisposableSerialPort serialPort = new DisposableSerialPort(portName, 4800, Parity.None, 8, StopBits.One);
            serialPort.ReadTimeout = 300;
            serialPort.WriteTimeout = 300;
            serialPort.RtsEnable = true;
            serialPort.DtrEnable = true;
            serialPort.Handshake = Handshake.None;
            SetBaudRate(boilerControllerClass, serialPort);
            return serialPort;
        }

        /// <summary>
        /// Once opened, the probe controller is always closed again, even if GetBoilerIdentifier
        /// throws; in that case the exception propagates to the caller. A controller that cannot
        /// open yields null without being queried.
        /// </summary>
        private IBoilerIdentifier TestBoilerController(BoilerController testBoilerController)
        {
            IBoilerIdentifier boilerIdentifier = null;
            if (testBoilerController.Open())
            {
                try
                {
                    boilerIdentifier = testBoilerController.GetBoilerIdentifier();
                }
                finally
                {
                    testBoilerController.Close();
                }
            }
            return boilerIdentifier;
        }

        /// <summary>
        /// The old controller is closed before the new one is opened, so a port they share is
        /// released first. The new controller is stored even if its Open returns false.
        /// </summary>
        private void ChangeBoilerController(BoilerController newBoilerController)
        {
            if (this.boilerController != null)
            {
                // Close oude boilercontroller
                this.boilerController.Close();
                this.boilerController = null;
            }
            if (newBoilerController != null)
            {
                // Open nieuwe boilercontroller
                newBoilerController.Open();
            }
            this.boilerController = newBoilerController;
        }

        /// <summary>
        /// Reuse applies only to gateways: a controller must be active, the string must be a
        /// gateway string, and it must equal CurrentPortName exactly.
        /// </summary>
        private bool UseExistingBoilerController(string boilerConnectionString)
        {
            bool returnValue = false;
            if (this.boilerController != null && CommunicationUtils.IsPortGateway(boilerConnectionString)
                && this.CurrentPortName == boilerConnectionString)
                returnValue = true;
            return returnValue;
        }

        #endregion

        /// <summary>
        /// Baud rate for each serial controller type; SetBaudRate rejects any type not listed here.
        /// </summary>
        private static Dictionary<Type, int> BaudRateMapping = new Dictionary<Type, int>() 
            { 
                { typeof(Avanta.AvantaBoilerController), 9600 },
                { typeof(Ralvinia.RalviniaBoilerController), 9600 },
                { typeof(MCBA.MCBABoilerController), 4800 },
                { typeof(MCBA.Gas210BoilerController), 4800 },
                { typeof(MCBA.Gas310BoilerController), 4800 },
                { typeof(Zalsarel.ZalsarelBoilerController), 9600 }
            };

        /// <summary>
        /// Protocol number for each controller type, matching the ProtocolNumber branches in
        /// SetBoilerController. In this class only SetBaudRate consults it, to tell non-serial
        /// controllers from unrecognized ones.
        /// </summary>
        private static Dictionary<Type, int> BoilerControllerMapping = new Dictionary<Type, int>() 
            { 
                { typeof(Avanta.AvantaBoilerController), 2 },
                { typeof(Ralvinia.RalviniaBoilerController), 5 },
                { typeof(CANopen.CANopenBoilerController), 6 },
                { typeof(MCBA.MCBABoilerController), 3 },
                { typeof(MCBA.Gas210BoilerController), 3 },
                { typeof(MCBA.Gas310BoilerController), 3 },
                { typeof(Zalsarel.ZalsarelBoilerController), 1 },
                { typeof(SiemensBSB.SiemensBSBBoilerController), 4 }
            };
    }
}
