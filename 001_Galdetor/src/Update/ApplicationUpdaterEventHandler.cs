namespace Galdetor.Update
{
    /// <summary>
    /// Handler of the ApplicationUpdater events (UpdateAvailable, Downloading, Error, ...).
    /// </summary>
    public delegate void ApplicationUpdaterEventHandler(object sender, MessageEventArgs e);
}
