using IXVEVO.SSF.Common;
using System.Windows.Forms;
using IXVEVO.SSF.WebService;
using IXVEVO.SupportFramework.Common.Utilities;

namespace SolutionsFrameworkService.ELRITRA.Models
{
 public   class ELRITRASettings
    {
     #region Data members
     /// <summary>
     /// Data members to hold the query string parameters of the SettingsServcie
     /// </summary>
      public bool IsSetter { get; set; }
      public string UserOptin { get; set; }
 
     #endregion
    }
}
