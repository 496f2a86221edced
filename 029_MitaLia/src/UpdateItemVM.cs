using System;
using MitaLia.Localization;

namespace MitaLia
{
    /// <summary>An update as a row of the list (UpdateItem) and its detail (UpdateItemDetail) show it.</summary>
    public class UpdateItemVM
    {
        public UpdateItemVM(Update update)
        {
            Update = update;
            Date = update.DetectedDate.Year == 1 ? string.Empty : update.DetectedDate.ToLocalTime().ToShortDateString();
        }

        public Update Update { get; }
        public string Title => Update.Symptom;
        public string Message => Update.Symptom;
        public string Description => Update.Description;
        public string SPNumber => Update.SPName;
        public string SPver => Update.Version;
        public string SPSize => Update.SPSize > 0 ? (Update.SPSize / 1024.0 / 1024.0).ToString("0.0") + " MB" : string.Empty;
        public string Date { get; set; }
        public string ImportanceTooptip => TranslationManager.Instance.GetString("Update_Importance_" + Update.Importance);

        /// <summary>Only an update that is still to install, and that has a download, can be installed.</summary>
        public bool IsApplicable => Update.CanBeDetected == "0" && !string.IsNullOrEmpty(Update.UrlResultUI);

        public bool EnableSelect { get; set; } = true;
        public bool EnableInstall { get; set; } = true;
        public bool EnableDate { get; set; } = true;

        /// <summary>The most important first, then by title.</summary>
        public static int SortByImportance(UpdateItemVM first, UpdateItemVM second)
        {
            int order = first.Update.Importance.CompareTo(second.Update.Importance);
            return order != 0 ? order : string.Compare(first.Title, second.Title, StringComparison.CurrentCulture);
        }
    }
}
