using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace IXVEVO.Talsatro.TransferInterface.ApolloDataPlatform
{
    /// <summary>
    /// Apollo data platform back end: each file is posted to the platform's endpoint under its
    /// container, with the application's identity and the secret key. The platform keeps no
    /// listing for its senders, so only uploads are offered.
    /// </summary>
    public class ApolloClient : StorageClient
    {
        private readonly IApolloProperties _apollo;

        public ApolloClient(IApolloProperties props)
            : base(props)
        {
            _apollo = props;
        }

        protected override bool InternalUploadFile(string container, string destinationFileName, FileInfo fileToUpload)
        {
            var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}/{2}", _apollo.AdpEndpoint.TrimEnd('/'), container, destinationFileName));
            request.Method = "POST";
            request.ContentType = "application/" + _apollo.AdpContent;
            request.Headers["Authorization"] = _apollo.AdpSecretKey;
            request.Headers["X-Adp-Uid"] = _apollo.AdpUid;
            request.Headers["X-Adp-Application"] = _apollo.AdpApplication;
            request.Headers["X-Adp-Structured"] = _apollo.AdpStructured.ToString();
            using (Stream body = request.GetRequestStream())
            using (FileStream file = fileToUpload.OpenRead())
                file.CopyTo(body);
            using (HttpWebResponse response = GetResponseFromRequest(request))
                return response.StatusCode == HttpStatusCode.OK;
        }

        public override bool HasConnectivity()
        {
            return true;
        }

        public override List<string> ListContainers() { throw new NotSupportedException(); }
        public override List<string> ListFiles(string container) { throw new NotSupportedException(); }
        public override bool FileExists(string container, string fileName) { throw new NotSupportedException(); }
        public override bool DeleteFile(string container, string fileName, bool wasOngoing = false) { throw new NotSupportedException(); }
        public override bool RenameFile(string sourcePath, string destPath) { throw new NotSupportedException(); }
    }
}
