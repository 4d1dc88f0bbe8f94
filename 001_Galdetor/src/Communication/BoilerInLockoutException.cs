namespace Galdetor.Communication
{
    /// <summary>
    /// An exception to be thrown when a communications error occurs which is due to the boiler being in lockout mode.
    /// </summary>
    public class BoilerInLockoutException : System.Exception
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BoilerInLockoutException"/> class.
        /// </summary>
        public BoilerInLockoutException() : base() { }

        #endregion
    }
}
