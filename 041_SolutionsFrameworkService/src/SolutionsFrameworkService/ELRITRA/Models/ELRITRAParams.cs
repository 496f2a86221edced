using IXVEVO.SSF.Common;
using System.Windows.Forms;
using IXVEVO.SSF.WebService;
using IXVEVO.SupportFramework.Common.Utilities;
using SolutionsFrameworkService.ELRITRA.Utils;
using Microsoft.Win32;
using IXVEVO.SupportFramework.Common;

namespace SolutionsFrameworkService.ELRITRA.Models
{
 public   class ELRITRAParams
    {
     #region Data members

     /// <summary>
     /// Data members to hold the query string parameters of the ELRITRAService
     /// </summary>
      public string RemoteFile { get; set; }
      public string FileTitle { get; set; }
      public string LC { get; set; }
      public string CC { get; set; }
      public string Source {  get; set; }
      public int CallerPid { get; set; }
      public int CallerParentPid { get; set; }

      /// <summary>
      /// Method to create a temporary queryString for use with the startELRITRA method
      /// </summary>
      /// <returns></returns>
      public string GetKey()
      {
          return string.Format(".{0}.{1}.{2}", RemoteFile.GetHashCode(), FileTitle.GetHashCode(), Source.GetHashCode());
      }


      #endregion // Data members
    }
     public class ELRITRAResults
     {
     
         public string Status { get; set; }
         public string ErrorText { get; set; }


     }

}
