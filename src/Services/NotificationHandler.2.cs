namespace ObbeRa.Services
{
    public interface INotificationHandler
    {
        /// <summary>
        /// Called with the EntryPoint from a push message's data payload.
        /// </summary>
        void HandleNotification(string entryPoint);
    }

    public interface IPushNotificationTokenAccessor
    {
        /// <summary>
        /// Gives access to the push token stored when Firebase issues it.
        /// </summary>
        Task<string> GetTokenAsync();
    }

}
