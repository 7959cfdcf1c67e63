namespace MiteNia.Properties
{
    public sealed partial class Settings
    {
        private static readonly object sSaveLock = new object();

        /// <summary>
        /// The UI and the sync threads save at any time; a save reads user.config and writes it
        /// again, so two at once can read a file half written (under Mono: "Root element is
        /// missing"). One save at a time.
        /// </summary>
        public override void Save()
        {
            lock (sSaveLock) {
                base.Save();
            }
        }
    }
}
