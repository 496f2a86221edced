/*
 * Answers the default action with this assembly's version wrapped in a VersionResult; it takes no
 * parameters and its Request is always null.
 */
using System.Net;
using System.Reflection;
using IXVEVO.SSF.Common;
using IXVEVO.SSF.WebService.Models;

namespace SolutionsFrameworkService.ELRITRA.Models
{
    public class ELRITRAVersionController : IController
    {
        public object DefaultAction()
        {
            var v = Assembly.GetExecutingAssembly().GetName().Version;
            string ver = string.Format("{0}", v.ToString());
            return new VersionResult(ver);
        }
        public HttpListenerRequest Request { get { return null; } }
    }
}
