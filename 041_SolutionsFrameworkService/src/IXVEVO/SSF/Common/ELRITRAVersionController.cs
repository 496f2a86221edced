/*
 * Answers a request with the version of the executing assembly and exposes no HTTP request.
 */
using System;
using System.Net;
using System.Windows.Forms;
using IXVEVO.SSF.WebService;
using IXVEVO.SSF.WebService.Models;
using System.Reflection;

namespace IXVEVO.SSF.Common
{
    public class ELRITRAVersionController : IController
    {
	    public object DefaultAction()
	    {
	        return new VersionResult(Assembly.GetExecutingAssembly().GetName().Version.ToString());
	    }

        public HttpListenerRequest Request { get { return null; } }
	}
}
