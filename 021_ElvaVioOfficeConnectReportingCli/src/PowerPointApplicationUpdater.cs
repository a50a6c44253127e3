namespace ElvaVio.OfficeConnect.Reporting.Clients.PowerPoint
{
    using Common;
    using ElvaVio.Common;
    using ViewModels;
    using Windows;
    using Strings = Common.Strings;

    public class PowerPointApplicationUpdater : ApplicationUpdater
    {
        #region Public Properties

        public override string CustomUpdateMessageSegment => Strings.PowerPointCustomUpdateMessage;

        #endregion Public Properties

        #region Protected Properties

        /// <summary>
        /// Returning false keeps the base updater from restarting the host once an update is
        /// applied.
        /// </summary>
        protected override bool RestartApplication => false;

        #endregion Protected Properties

        #region Constructors

        /// <summary>
        /// Each instance creates its own DialogClient for the base updater's prompts.
        /// </summary>
        public PowerPointApplicationUpdater(ISettingsProvider settingsProvider) : base(new DialogClient(), settingsProvider)
        {

        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Left empty so an update never shuts down the host presentation application.
        /// </summary>
        public override void CloseApplication()
        {
            // Don't close the app
        }
        #endregion Public Methods
    }
}
