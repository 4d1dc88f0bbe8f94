using Galdetor.Data;
using Galdetor.Model;

namespace Galdetor.Communication
{
    /// <summary>
    /// The boiler communication as the rest of the program sees it: identify the boiler, read and
    /// write its data models. Opening and closing stay with CommunicationManager.
    /// </summary>
    public interface IBoilerController
    {
        /// <summary>
        /// The state of the connection and the port it is on; replaced whenever either changes.
        /// </summary>
        Connection Connection { get; }

        /// <summary>
        /// Reads the identification of the connected boiler; null if no boiler answers.
        /// </summary>
        IBoilerIdentifier GetBoilerIdentifier();

        /// <summary>
        /// Reads one model of one device; null if the model is not available.
        /// </summary>
        DataModel GetDataModel(ModelIdentifier modelIdentifier, DeviceIdentifier deviceIdentifier);

        /// <summary>
        /// Writes a model to the device it belongs to.
        /// </summary>
        void SetDataModel(DataModel dataModel);

        void SetUserLevel(UserLevel userLevel);

        void SetBoilerConnectionString(string boilerConnectionString);
    }
}
