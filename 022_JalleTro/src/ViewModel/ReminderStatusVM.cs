namespace JalleTro.ViewModel
{
    /// <summary>What the reminder window shows: the online offer, the offline one, and the upgrade or extend text.</summary>
    public class ReminderStatusVM : BindableBase
    {
        private bool showOnlineOffer;
        private bool showOfflineOffer;
        private string upgradeOrExtend = string.Empty;

        public bool ShowOnlineOffer
        {
            get { return showOnlineOffer; }
            set { SetProperty(ref showOnlineOffer, value, nameof(ShowOnlineOffer)); }
        }

        public bool ShowOfflineOffer
        {
            get { return showOfflineOffer; }
            set { SetProperty(ref showOfflineOffer, value, nameof(ShowOfflineOffer)); }
        }

        public string UpgradeOrExtend
        {
            get { return upgradeOrExtend; }
            set { SetProperty(ref upgradeOrExtend, value, nameof(UpgradeOrExtend)); }
        }
    }
}
